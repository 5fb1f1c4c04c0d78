/*
 * Tests the spraying setup screens through the Ambiente host: the installation menu and the
 * screens it opens, device loading and saving, flow controller calibration, and the operator
 * screen with its advanced child. Abrir opens a screen for a controller type, and Obter reaches
 * the same instance. Componente builds identities on microcontroller 1, which the tests use to
 * find the flow controller a screen wrote to. A finished save is detected by swapping a screen's
 * popup command for a SynchronizedCommand that sets a flag. Handler failures are checked through
 * Ambiente.Falhou.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Windows.Input;
using Solribex.Maquina.Apresentacao.ModeloApresentacao.GerenciarControladores;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Microcontroladores.Dados;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Pulverizacao.Tests;

public class TelasConfiguracaoTests
{
    /// <summary>
    /// Opens a setup screen for the controller type as the host does, without waiting for its run.
    /// </summary>
    internal static T Abrir<T>(Ambiente ambiente, byte tipo) where T : PresentationModelBase<IdentidadeTipoControlador, Void>
    {
        // The run task completes only when the screen closes, so awaiting it would block until
        // then. It is discarded, and the instance is taken from Obter instead.
        _ = ambiente.Host.Abrir<T, IdentidadeTipoControlador, Void>(Ambiente.Tipo(tipo));
        return ambiente.Obter<T>();
    }

    /// <summary>
    /// The flow controller at component 1 is the one most tests read back after a save.
    /// </summary>
    internal static IdentidadeComponente Componente(int valor) => new(new IdentidadeMicrocontrolador(1), valor);

    [Theory]
    [InlineData(1, typeof(ModeloApresentacaoConfiguracaoPulverizacao<ModeloAplicacaoControladorPulverizacaoPonteH>))]
    [InlineData(2, typeof(ModeloApresentacaoConfiguracaoPulverizacao<ModeloAplicacaoControladorPulverizacaoTransistor>))]
    [InlineData(4, typeof(ModeloApresentacaoTelaSelecaoInstalacaoPulverizacao))]
    public async Task MenuAbreCadaTelaComOTipoEVoltarDesempilha(byte tipo, Type configuracao)
    {
        using var ambiente = new Ambiente();
        ambiente.Cadastrar(tipo);
        var navegacao = ambiente.Host.Navegacao;
        // The menu is opened for the same type that was registered, so the screens it opens
        // receive that type.
        _ = ambiente.Host.Abrir<ModeloApresentacaoTelaSelecaoInstalacaoPulverizacao, IdentidadeTipoControlador, Void>(Ambiente.Tipo(tipo));
        var menu = (ModeloApresentacaoTelaSelecaoInstalacaoPulverizacao)navegacao.Top;

        menu.BtnConfigPulverizacao.Execute(null);
        Assert.IsType(configuracao, navegacao.Top);
        // For type 4 the spraying button leaves the menu itself on top, so nothing is popped. For
        // types 1 and 2 a spraying screen with Void input and output is pushed, hence the cast for
        // PopAsync.
        if (navegacao.Top != menu)
        {
            await navegacao.PopAsync((PresentationModelBase<Void, Void>)navegacao.Top);
        }

        // Each of these screens is a ModeloApresentacaoConfiguracaoDispositivoControlando. Once
        // its device loads, the device's identity must carry the requested type, and going back
        // must return to the menu.
        foreach (var (botao, tela) in new (ICommand, Type)[]
        {
            (menu.BtnConfigFLuxoIncremntal, typeof(ModeloApresentacaoConfiguracaoControladorFluxoIncremental)),
            (menu.BtnConfigOperador, typeof(ModeloApresentacaoConfiguracaoDoOperador)),
            (menu.BtnSimularTrabalho, typeof(ModeloApresentacaoSimularVelocidade)),
            (menu.BtnTesteCalibracao, typeof(ModeloApresentacaoTesteDeCalibracao)),
        })
        {
            botao.Execute(null);
            Assert.IsType(tela, navegacao.Top);
            var aberta = (ModeloApresentacaoConfiguracaoDispositivoControlando)navegacao.Top;
            await Ambiente.Esperar(() => aberta.DispositivoControlando != null);
            Assert.Equal(Ambiente.Tipo(tipo), aberta.DispositivoControlando.Identidade.IdentidadeTipoControlador);
            aberta.ComandoVoltar.Execute(null);
            await Ambiente.Esperar(() => navegacao.Top == menu);
        }

        // The section screen receives a list holding only the menu's type.
        menu.BtnSessao.Execute(null);
        var secao = Assert.IsType<ModeloApresentacaoConfiguracaoSecao>(navegacao.Top);
        Assert.Equal([Ambiente.Tipo(tipo)], secao.IdentidadesTiposControlador);
        secao.ComandoVoltar.Execute(null);
        await Ambiente.Esperar(() => navegacao.Top == menu);
        // Leaving the menu empties the stack.
        menu.ComandoVoltar.Execute(null);
        await Ambiente.Esperar(() => navegacao.Top == null);
    }

    [Theory]
    [InlineData(0, 4)]
    [InlineData(2, 2)]
    public async Task ConfiguracaoDoDispositivoCarregaOuCriaESalvaComPopup(int existentes, int secoes)
    {
        using var ambiente = new Ambiente();
        // With existentes 0 no device exists, and the screen is expected to create one with four 3
        // m sections. With 2, the registered device keeps two sections. Either way exactly one
        // device must be applying afterwards, so loading adds no second device.
        if (existentes > 0)
        {
            ambiente.Cadastrar(1, existentes);
        }

        var tela = Abrir<ModeloApresentacaoConfiguracaoControladorFluxoIncremental>(ambiente, 1);
        await Ambiente.Esperar(() => tela.DispositivoControlando != null);
        Assert.Equal(Enumerable.Repeat(3d, secoes), tela.DispositivoControlando.Secoes.Select(s => s.Largura.Value));
        Assert.Single(ambiente.Maquina.DispositivosAplicando);

        var salvou = false;
        // Swapping the popup command lets the test see when the save has finished.
        tela.ShowPopupSalvar = new SynchronizedCommand(() => salvou = true);
        tela.DispositivoControlando.Parametros.NomeDoProduto = "Glifosato";
        tela.ComandoSalvar.Execute(null);
        await Ambiente.Esperar(() => salvou);
        // The stored device, looked up by the screen's identity, must carry the edited product
        // name.
        Assert.Equal("Glifosato", ambiente.Maquina.DispositivosControlando[tela.DispositivoControlando.Identidade].Parametros.NomeDoProduto);
    }

    /// <summary>
    /// A closed session shows its warning and loads nothing; without a setup, saving, the work
    /// simulation, the operator's advanced button and leaving do nothing and do not fail.
    /// </summary>
    [Fact]
    public async Task SessaoDoDispositivoFechadaAvisaENadaCarrega()
    {
        using var ambiente = new Ambiente();
        ambiente.Cadastrar(1);
        // With the session closed, loading stops at a warning and DispositivoControlando stays
        // null for all the calls below.
        ambiente.Maquina.SessaoAberta = false;

        var tela = Abrir<ModeloApresentacaoConfiguracaoControladorFluxoIncremental>(ambiente, 1);

        await ambiente.EsperarLinha("Warning: SessaoFechada: Sessao do Dispositivo fechada");
        Assert.Null(tela.DispositivoControlando);
        tela.ComandoSalvar.Execute(null);
        Assert.False(Ambiente.Falhou("ModeloApresentacaoConfiguracaoDispositivoControlando.FuncaoSalvar"));

        var operador = Abrir<ModeloApresentacaoConfiguracaoDoOperador>(ambiente, 1);
        // The operator screen only logs that the device was not found, and its advanced command
        // must then do nothing.
        await ambiente.EsperarLinha("Info: : Dispositivo de control no encontrado");
        operador.ComandoAvancado.Execute(null);
        Assert.False(Ambiente.Falhou("ModeloApresentacaoConfiguracaoDoOperador.AbrirTelaAvancado"));

        var aberta = ambiente.Host.Abrir<ModeloApresentacaoSimularVelocidade, IdentidadeTipoControlador, Void>(Ambiente.Tipo(1));
        var simulacao = ambiente.Obter<ModeloApresentacaoSimularVelocidade>();
        simulacao.ComandoAlterarPonteciaManual.Execute(5f);
        Assert.False(Ambiente.Falhou("ModeloApresentacaoSimularVelocidade.FuncaoAlterarPotenciaManual"));
        simulacao.ComandoVoltar.Execute(null);
        // The simulation's run must still end successfully when the screen is left with no device.
        await Ambiente.Esperar(() => aberta.IsCompleted);
        Assert.True(aberta.IsCompletedSuccessfully);
    }

    [Theory]
    [InlineData(0, 1, 600f)]
    [InlineData(2, 2, 650f)]
    public async Task ControladorDeFluxoCarregaSalvaRestauraEAtualiza(int conhecido, int usado, float k)
    {
        using var ambiente = new Ambiente();
        var dispositivo = ambiente.Cadastrar(1);
        // With conhecido 0 the device names no flow component, so component 1 is used and K reads
        // 600. Naming component 2 selects the controller whose K is 650.
        if (conhecido > 0)
        {
            dispositivo.ComponenteTeorico1.IdentidadeComponente = Componente(conhecido);
        }

        var tela = Abrir<ModeloApresentacaoConfiguracaoControladorFluxoIncremental>(ambiente, 1);
        // K is compared only after DesabilitadoSemComunicao turns true.
        await Ambiente.Esperar(() => tela.DesabilitadoSemComunicao);
        Assert.Equal(k, tela.ConfiguracaoControladorFluxoIncremental.FlowmeterK);

        var salvou = false;
        tela.ShowPopupSalvar = new SynchronizedCommand(() => salvou = true);
        tela.ConfiguracaoControladorFluxoIncremental.FlowmeterK = 700;
        // Calibrating writes the edited K of 700 to the controller at the component in use, then
        // shows the save popup.
        tela.ComandoCalibrarFluxo.Execute(null);
        await Ambiente.Esperar(() => salvou);
        var controlador = ambiente.Maquina.ControladoresFluxo[Componente(usado)];
        Assert.Equal(700, controlador.Configuracao.FlowmeterK);

        tela.ConfiguracaoControladorFluxoIncremental.FlowmeterK = 800;
        // Restore returns to the last value written, 700, not the 800 typed since.
        tela.ComandoRestaurar.Execute(null);
        Assert.Equal(700, tela.ConfiguracaoControladorFluxoIncremental.FlowmeterK);

        controlador.Configuracao.FlowmeterK = 900;
        // Refresh rereads from the controller and picks up the 900 set there directly.
        tela.ComandoAtualizar.Execute(null);
        await Ambiente.Esperar(() => tela.ConfiguracaoControladorFluxoIncremental.FlowmeterK == 900);
    }

    [Fact]
    public async Task SemControladorDeFluxoAsTelasAvisamDepoisDasCincoTentativas()
    {
        using var ambiente = new Ambiente();
        ambiente.Cadastrar(1);
        // With no controllers both screens keep retrying. Each is expected to warn after five
        // attempts, between 4.5 and 10 seconds after opening.
        ambiente.Maquina.ControladoresFluxo.Clear();
        var relogio = Stopwatch.StartNew();

        var fluxo = Abrir<ModeloApresentacaoConfiguracaoControladorFluxoIncremental>(ambiente, 1);
        var operador = Abrir<ModeloApresentacaoConfiguracaoDoOperador>(ambiente, 1);
        var avisos = new ConcurrentBag<double>();
        // One command is shared by both screens, so each warning records its own elapsed time in
        // the bag.
        fluxo.ShowPopupSemComunicacao = operador.ShowPopupSemComunicacao = new SynchronizedCommand(() => avisos.Add(relogio.Elapsed.TotalSeconds));

        // Two entries mean both screens have warned.
        await Ambiente.Esperar(() => avisos.Count == 2);
        Assert.All(avisos, segundos => Assert.InRange(segundos, 4.5, 10));

        // With nothing read there is nothing to restore.
        fluxo.ComandoRestaurar.Execute(null);
        Assert.False(Ambiente.Falhou("ModeloApresentacaoConfiguracaoControladorFluxoIncremental.FuncaoRestaurarParametros"));
    }

    [Fact]
    public async Task OperadorCarregaSalvaDispositivoEFluxoERestaura()
    {
        using var ambiente = new Ambiente();
        var dispositivo = ambiente.Cadastrar(2);
        dispositivo.Parametros.NomeDoProduto = "Glifosato";
        // The operator screen shows PorcentagemErroDesligamentoValvula as
        // PorcentagemNivelDoTanqueAlarme.
        dispositivo.Parametros.PorcentagemErroDesligamentoValvula = 15;

        var tela = Abrir<ModeloApresentacaoConfiguracaoDoOperador>(ambiente, 2);
        await Ambiente.Esperar(() => tela.ConectadoEletronica);
        Assert.Equal("Glifosato", tela.NomeDoProduto);
        Assert.Equal(15f, tela.PorcentagemNivelDoTanqueAlarme);
        // K 600 comes from the flow controller at component 1, not from the device.
        Assert.Equal(600, tela.ConfiguracaoControladorFluxoIncremental.FlowmeterK);

        var salvou = false;
        tela.ShowPopupConfigSalvar = new SynchronizedCommand(() => salvou = true);
        tela.NomeDoProduto = "Atrazina";
        tela.PorcentagemNivelDoTanqueAlarme = 20;
        tela.ConfiguracaoControladorFluxoIncremental.LpmSetPointMin = 3;
        // Saving writes the name and percentage to the device. LpmSetPointMin goes both to the
        // device's VazaoMinima and to the controller at component 1.
        tela.ComandoSalvar.Execute(null);
        await Ambiente.Esperar(() => salvou);
        var parametros = ambiente.Maquina.DispositivosControlando[dispositivo.Identidade].Parametros;
        Assert.Equal(("Atrazina", 20f, 3f), (parametros.NomeDoProduto, parametros.PorcentagemErroDesligamentoValvula.Value, parametros.VazaoMinima.Value));
        Assert.Equal(3, ambiente.Maquina.ControladoresFluxo[Componente(1)].Configuracao.LpmSetPointMin);

        tela.NomeDoProduto = "Outro";
        tela.PorcentagemNivelDoTanqueAlarme = 1;
        tela.ConfiguracaoControladorFluxoIncremental.LpmSetPointMin = 9;
        // Restore brings back the values just saved, not those loaded when the screen opened.
        tela.ComandoRestaurar.Execute(null);
        Assert.Equal(("Atrazina", 20f, 3f), (tela.NomeDoProduto, tela.PorcentagemNivelDoTanqueAlarme.Value, tela.ConfiguracaoControladorFluxoIncremental.LpmSetPointMin));
    }

    [Theory]
    [InlineData(false, true)]
    [InlineData(true, false)]
    public async Task AvancadoDevolveEdicoesNoVoltarEOsValoresDadosNoCancelar(bool cancelar, bool esperado)
    {
        using var ambiente = new Ambiente();
        ambiente.Cadastrar(1);
        var operador = Abrir<ModeloApresentacaoConfiguracaoDoOperador>(ambiente, 1);
        await Ambiente.Esperar(() => operador.ConectadoEletronica);
        // The advanced screen is resolved before opening so its popup can be swapped first. The
        // screen pushed afterwards must be this same instance.
        var avancado = ambiente.Obter<ModeloApresentacaoConfiguracaoDoOperadorAvancado>();
        var definiu = false;
        avancado.ShowPopupSalvar = new SynchronizedCommand(() => definiu = true);

        operador.ComandoAvancado.Execute(null);
        Assert.Same(avancado, ambiente.Host.Navegacao.Top);
        avancado.OperadorAvancado.InverterValvula = avancado.OperadorAvancado.RetornoCalibrado = true;
        // Definir shows the popup but keeps the screen open. The close that follows decides the
        // result: Voltar hands back the edited true flags, while Cancelar leaves both false.
        avancado.ComandoDefinir.Execute(null);
        Assert.True(definiu);
        (cancelar ? avancado.ComandoCancelar : avancado.ComandoVoltar).Execute(null);

        // Both flags are null until the operator screen writes the result into the parameters.
        var parametros = operador.DispositivoControlando.Parametros;
        await Ambiente.Esperar(() => parametros.RetornoCalibrado != null);
        Assert.Equal((esperado, esperado), (parametros.InverterValvula.Value, parametros.RetornoCalibrado.Value));
    }

    /// <summary>
    /// The host can take the advanced screen away with no result: the flags stay as they were.
    /// </summary>
    [Fact]
    public async Task AvancadoDeixadoSemResultadoMantemOsParametros()
    {
        using var ambiente = new Ambiente();
        ambiente.Cadastrar(1).Parametros.InverterValvula = true;
        var operador = Abrir<ModeloApresentacaoConfiguracaoDoOperador>(ambiente, 1);
        await Ambiente.Esperar(() => operador.ConectadoEletronica);
        var avancado = ambiente.Obter<ModeloApresentacaoConfiguracaoDoOperadorAvancado>();

        operador.ComandoAvancado.Execute(null);
        avancado.OperadorAvancado.InverterValvula = false;
        // Popping directly goes past both Voltar and Cancelar, so the screen returns no result.
        await ambiente.Host.Navegacao.PopAsync(avancado);
        // The delay gives any write-back time to happen before the flags are read: InverterValvula
        // must stay true and RetornoCalibrado null.
        await Task.Delay(200);

        Assert.False(Ambiente.Falhou("ModeloApresentacaoConfiguracaoDoOperador.AbrirTelaAvancado"));
        Assert.Equal<(bool?, bool?)>((true, null), (operador.DispositivoControlando.Parametros.InverterValvula, operador.DispositivoControlando.Parametros.RetornoCalibrado));
    }
}
