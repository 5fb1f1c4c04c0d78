/*
 * Runs each spraying controller model (Nenhum, PonteH, Transistor and Manual) against the
 * in-memory machine held by Ambiente, then checks the model's state or the lines the machine
 * writes to Ambiente.Saida. Most tests start with Inicializar. It registers the devices, runs
 * ComandoInicializar and waits until the total work is known, so later steps find an initialised
 * controller in Maquina.Controladores. The tests change the machine's public state, publish that
 * change through a Publicar call or the bus, and then assert. Commands are started with Execute
 * and give back nothing to await, so their effect is awaited through the line the machine writes.
 */
using System.Collections.Concurrent;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloPulverizacao.DispositivosAplicando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloPulverizacao.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloPulverizacao.Indicadores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloPulverizacao.Sensores;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarme;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarmeResumido;
using Solribex.Maquina.Mensagens;
using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosAplicando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.Indicadores.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.Sensores.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposAplicacao.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDeTrabalho.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDeTrabalho.Eventos;
using Solribex.Mathematics.Model.Dimensions.Length;
using Manual = Solribex.Maquina.Controladores.ModeloAplicacao.Pulverizacao.ModeloAplicacaoControladorPulverizacaoTransistorManual;
using Nenhum = Solribex.Maquina.Controladores.ModeloAplicacao.Pulverizacao.ModeloAplicacaoControladorPulverizacaoNenhum;
using PonteH = Solribex.Maquina.Controladores.ModeloAplicacao.Pulverizacao.ModeloAplicacaoControladorPulverizacaoPonteH;
using Transistor = Solribex.Maquina.Controladores.ModeloAplicacao.Pulverizacao.ModeloAplicacaoControladorPulverizacaoTransistor;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Pulverizacao.Tests;

public class ControladorTests
{
    /// <summary>
    /// Each row pairs a model type with its controller type number. carregaTrabalho is true only
    /// for PonteH, because the expected log line names type 1.
    /// </summary>
    [Theory]
    [InlineData(typeof(Nenhum), 0, false)]
    [InlineData(typeof(PonteH), 1, true)]
    [InlineData(typeof(Transistor), 2, false)]
    [InlineData(typeof(Manual), 4, false)]
    public async Task InicializarCarregaOControladorESomaAsOutrasSessoesDoTrabalho(Type tipoModelo, byte tipo, bool carregaTrabalho)
    {
        using var ambiente = new Ambiente();
        var maquina = ambiente.Maquina;
        // Both the list entry and SessaoAtual are replaced, so the current session (work 1, 10 s)
        // is the only entry with number 1. The sessions added next are the others that the model
        // can sum.
        maquina.SessoesDeTrabalho[0] = maquina.SessaoAtual = Sessao(1, 1, 10);
        // Sessions 2 and 3 share work 1. Session 4 belongs to work 2, and the machine's query
        // keeps only sessions of the requested work, so its 1000 s must never appear in a total.
        maquina.SessoesDeTrabalho.AddRange([Sessao(2, 1, 20), Sessao(3, 1, 30), Sessao(4, 2, 1000)]);

        // The preparing step runs after Cadastrar has created the devices and before
        // initialisation. The goals and the product name therefore come from the registry when the
        // model loads.
        var modelo = await Inicializar(ambiente, tipoModelo, tipo, 4, () =>
        {
            var aplicando = maquina.DispositivosAplicando.Values.Single();
            aplicando.ColecaoMetaIndicador = new([new MetaIndicador("Dose", 100)]);
            aplicando.ColecaoMetaSensor = new([new MetaSensor("Pressao", 3)]);
            aplicando.ColecaoMetaAlarme = new([new MetaAlarme("Tanque", 10)]);
            maquina.DispositivosControlando.Values.Single().Parametros.NomeDoProduto = "Herbicida";
        });

        Assert.Equal([new MetaIndicador("Dose", 100)], modelo.MetasIndicador.Valores);
        Assert.Equal([new MetaSensor("Pressao", 3)], modelo.MetasSensorEditavel.Valores);
        Assert.Equal([new MetaAlarme("Tanque", 10)], modelo.MetasAlarmeEditavel.Valores);
        // The editable goals must be a separate object, so edits made on screen don't change the
        // values shown as current.
        Assert.NotSame(modelo.MetasIndicador, modelo.MetasIndicadorEditavel);
        Assert.Equal(["Herbicida", "Herbicida"], new[] { modelo.Parametros.NomeDoProduto, modelo.ParametrosEditavel.NomeDoProduto });
        Assert.Equal("Pressao", modelo.Sensores.Valores.Single().Nome);
        // One status per section, and Inicializar creates four sections by default.
        Assert.Equal(4, modelo.StatusDasSessoes.Count);
        // Worked example: Indicadores holds only the current session, so it is 10. The screen
        // value and the total add the other sessions of work 1: 10 + 20 + 30 = 60, and session 4
        // is left out.
        Assert.Equal(10, modelo.Indicadores.TempoTrabalhado);
        Assert.Equal(60, modelo.IndicadoresParaTela.TempoTrabalhado);
        Assert.Equal(60, modelo.TrabalhoTotal);
        Assert.Equal(carregaTrabalho, ambiente.Saida.ToString().Contains("maquina: controlador do tipo 1: trabalho 1 carregado"));
    }

    /// <summary>
    /// With the session open, initialisation fails because no device was registered (Cadastrar is
    /// not called). With the session closed, the device session request fails first with
    /// SessaoFechada.
    /// </summary>
    [Theory]
    [InlineData(true, "Warning: Inicializar controlador: DispositivoNaoEncontrado")]
    [InlineData(false, "Warning: Sessão do dispositivo: SessaoFechada")]
    public async Task InicializarQueFalhaMostraOAvisoEHabilitaOMenu(bool sessaoAberta, string aviso)
    {
        using var ambiente = new Ambiente();
        ambiente.Maquina.SessaoAberta = sessaoAberta;
        var modelo = ambiente.Obter<PonteH>();
        // The menu is disabled first, so the wait below proves that the failure turned it back on.
        modelo.MenuEnabled = false;

        modelo.ComandoInicializar.Execute(null);

        await ambiente.EsperarLinha(aviso);
        await Ambiente.Esperar(() => modelo.MenuEnabled);
        Assert.Null(modelo.Controlador);
    }

    [Fact]
    public async Task FinalizarEncerraOControladorESoltaAsInscricoes()
    {
        using var ambiente = new Ambiente();
        var modelo = await Inicializar<Transistor>(ambiente, 2);

        modelo.ComandoFinalizar.Execute(null);

        await ambiente.EsperarLinha("maquina: controlador do tipo 2: finalizado");
        await Ambiente.Esperar(() => modelo.Controlador is null);
        // The machine removes the type from Controladores only in its FinalizarControlador
        // handler.
        Assert.False(ambiente.Maquina.Controladores.ContainsKey(Ambiente.Tipo(2)));
        // After finalising, a session change is published. The indicator staying null shows that
        // the model no longer follows session events.
        ambiente.Maquina.SessaoAtual = Sessao(1, 1, 7);
        await ambiente.Maquina.PublicarSessaoDeTrabalho();
        Assert.Null(modelo.Indicadores.TempoTrabalhado);
    }

    /// <summary>
    /// The two speeds sit on either side of the speed at which floor lines start updating. Each row
    /// expects a different UpdateFloorLines.
    /// </summary>
    [Theory]
    [InlineData(1.4f, false)]
    [InlineData(1.5f, true)]
    public async Task MudancaDoControladorAtualizaSensoresIndicadoresSecoesELinhas(float velocidade, bool linhas)
    {
        using var ambiente = new Ambiente();
        var modelo = await Inicializar<Transistor>(ambiente, 2);
        // The flag is preset to the opposite of the expected value, so the assertion can only pass
        // if the published state set it.
        modelo.UpdateFloorLines = !linhas;
        var status = ambiente.Maquina.Controladores[Ambiente.Tipo(2)];
        status.Velocidade = velocidade;
        status.Sensores = [new ValorSensor("Pressao", 3)];
        // Sections are zero-based here, so index 2 is the third section, which gives [false,
        // false, true, false] below.
        status.Secoes[2].Status = true;
        // The machine's list still holds only its first session, which has no indicators. The
        // screen value is therefore the current 10 with nothing added.
        ambiente.Maquina.SessaoAtual = Sessao(1, 1, 10);

        await ambiente.Maquina.PublicarControlador(Ambiente.Tipo(2));

        Assert.Equal(linhas, modelo.UpdateFloorLines);
        Assert.Equal(3, modelo.Sensores.Valores.Single().Valor);
        Assert.Equal([false, false, true, false], modelo.StatusDasSessoes.Select(s => s.Status));
        Assert.Equal(10, modelo.Indicadores.TempoTrabalhado);
        Assert.Equal(10, modelo.IndicadoresParaTela.TempoTrabalhado);
    }

    [Fact]
    public async Task MudancasDaSessaoEDosDispositivosAtualizamIndicadoresMetasEParametros()
    {
        using var ambiente = new Ambiente();
        var modelo = await Inicializar<Transistor>(ambiente, 2);
        var (bus, dispositivo) = (ambiente.Host.Bus, ambiente.Maquina.Dispositivo);

        ambiente.Maquina.SessaoAtual = Sessao(1, 1, 7);
        await ambiente.Maquina.PublicarSessaoDeTrabalho();
        var aplicando = ambiente.Maquina.DispositivosAplicando.Values.Single();
        aplicando.ColecaoMetaIndicador = new([new MetaIndicador("Dose", 150)]);
        // Saving through the repositories makes the machine publish DispositivoAplicandoAtualizado
        // and DispositivoControlandoAtualizado. The model must take the new goals and parameters
        // from those events.
        await RepositorioDispositivoAplicandoPulverizacao.Alterar(bus, dispositivo, aplicando);
        var controlando = ambiente.Maquina.DispositivosControlando.Values.Single();
        controlando.Parametros.NomeDoProduto = "Fungicida";
        await RepositorioDispositivoControlandoPulverizacao.Alterar(bus, dispositivo, controlando);

        Assert.Equal(7, modelo.Indicadores.TempoTrabalhado);
        Assert.Equal(7, modelo.TrabalhoTotal);
        Assert.Equal([new MetaIndicador("Dose", 150)], modelo.MetasIndicador.Valores);
        // The editable goals stay empty: the device event updates only the current goals, not
        // values the user may be editing.
        Assert.Empty(modelo.MetasIndicadorEditavel.Valores);
        Assert.Equal(["Fungicida", "Fungicida"], new[] { modelo.Parametros.NomeDoProduto, modelo.ParametrosEditavel.NomeDoProduto });

        // Another device's session leaves this device's indicators as they are.
        await bus.Publish(new SessaoDeTrabalhoAlterada(Sessao(1, 1, 99) with { Identidade = new(new IdentidadeDispositivo(2), 1) }));
        Assert.Equal(7, modelo.Indicadores.TempoTrabalhado);
    }

    [Fact]
    public async Task SalvarParametrosGravaOsEditaveisNoDispositivoControlando()
    {
        using var ambiente = new Ambiente();
        var modelo = await Inicializar<Transistor>(ambiente, 2);
        modelo.ParametrosEditavel.NomeDoProduto = "Herbicida";

        modelo.ComandoAlteraParametroPulverizacao.Execute(null);

        // The machine's description lists only parameters whose value is not null, so only
        // NomeDoProduto appears. The result line must follow it directly.
        await ambiente.EsperarLinha("maquina: registro: dispositivo controlando do tipo 2 alterado: NomeDoProduto=Herbicida\nInfo: : Ok");
        Assert.Equal("Herbicida", ambiente.Maquina.DispositivosControlando.Values.Single().Parametros.NomeDoProduto);
    }

    [Theory]
    [InlineData(true, "Info: : Ok")]
    [InlineData(false, "Info: Erro: Obter Dispositivo Aplicando: DispositivoNaoEncontrado")]
    public async Task SalvarMetasGravaAsEditaveisNoDispositivoAplicando(bool existe, string resultado)
    {
        using var ambiente = new Ambiente();
        var modelo = await Inicializar<Transistor>(ambiente, 2);
        modelo.MetasIndicadorEditavel.SubstituirValores([new MetaIndicador("Dose", 120)], false);
        modelo.MetasSensorEditavel.SubstituirValores([new MetaSensor("Pressao", 3)], false);
        modelo.MetasAlarmeEditavel.SubstituirValores([new MetaAlarme("Tanque", 10)], false);
        if (!existe)
        {
            // With no applying device registered and no Inicializar flag on the read, the machine
            // answers DispositivoNaoEncontrado. The save fails before anything is written.
            ambiente.Maquina.DispositivosAplicando.Clear();
        }

        modelo.ComandoAlteraMetas.Execute(null);

        await ambiente.EsperarLinha(resultado);
        Assert.Equal(existe, ambiente.Saida.ToString().Contains("aplicando alterado: 1 metas de indicador, 1 de sensor, 1 de alarme"));
        // The current goals change only when the save went through.
        Assert.Equal(existe, modelo.MetasIndicador.Valores.Contains(new MetaIndicador("Dose", 120)));
    }

    [Fact]
    public async Task SoAlarmesDesteDispositivoEAplicacaoEntramNasListasEAbremOPopup()
    {
        using var ambiente = new Ambiente();
        var modelo = await Inicializar<Transistor>(ambiente, 2);
        var popups = new ConcurrentBag<object>();
        modelo.ShowPopupAlarme += popups.Add;
        modelo.ShowPopupAlarmeResumido += popups.Add;
        var pulverizacao = FabricaIdentidadeTipoAplicacao.Pulverizacao;
        var deste = new IdentidadeDispositivoAplicando(ambiente.Maquina.Dispositivo, pulverizacao);

        // Three sources: another device with the same application type, this device with
        // application type 2, and this device with spraying. Only the last one may be accepted.
        foreach (var aplicando in new IdentidadeDispositivoAplicando[] { new(new IdentidadeDispositivo(2), pulverizacao), new(ambiente.Maquina.Dispositivo, new IdentidadeTipoAplicacao(2)), deste })
        {
            await ambiente.Host.Bus.Publish(new ApontamentoAlarmeAlterada<SensoresPulverizacao>(new(new(aplicando))));
            await ambiente.Host.Bus.Publish(new ApontamentoAlarmeResumidoAlterada<SensoresPulverizacao>(new(new(aplicando))));
        }

        await Ambiente.Esperar(() => popups.Count >= 2);
        // The short extra delay lets any wrongly accepted alarm arrive before the count is checked
        // to be exactly 2.
        await Task.Delay(100);
        Assert.Equal(2, popups.Count);
        Assert.Equal(deste, Assert.Single(modelo.ListaApontamentoAlarmes).Identidade.IdentidadeDispositivoAplicando);
        Assert.Equal(deste, Assert.Single(modelo.ListaApontamentoAlarmesResumido).Identidade.IdentidadeDispositivoAplicando);
    }

    [Fact]
    public void PerspectivaLigaANavegacaoEAPrendeEnquantoLigada()
    {
        using var ambiente = new Ambiente();
        var modelo = ambiente.Obter<PonteH>();

        // Turning perspective on also turns navigation on. While perspective stays on, a request
        // to turn navigation off is ignored.
        modelo.SetPerspectiveMode(true);
        modelo.SetNavigationMode(false);
        Assert.True(modelo.PerspectiveMode && modelo.NavigationMode);

        // Leaving perspective keeps navigation on until it is turned off separately.
        modelo.SetPerspectiveMode(false);
        Assert.True(!modelo.PerspectiveMode && modelo.NavigationMode);

        modelo.SetNavigationMode(false);
        Assert.False(modelo.NavigationMode);
    }

    /// <summary>
    /// Columns: section states ('1' on, left to right), zero-based index of the section asked for,
    /// on or off, controller status, and whether the request reaches the machine. The last two rows
    /// cover a controller that is off and an index past the last section.
    /// </summary>
    [Theory]
    [InlineData("0000", 0, true, true, true)]
    [InlineData("0100", 0, true, true, false)]
    [InlineData("1111", 0, false, true, true)]
    [InlineData("1000", 0, false, true, false)]
    [InlineData("0000", 3, true, true, true)]
    [InlineData("0010", 3, true, true, false)]
    [InlineData("0011", 3, false, true, true)]
    [InlineData("0001", 3, false, true, false)]
    [InlineData("1001", 1, true, true, true)]
    [InlineData("1101", 2, true, true, false)]
    [InlineData("1100", 1, false, true, true)]
    [InlineData("0100", 1, false, true, false)]
    [InlineData("01", 0, true, true, true)]
    [InlineData("10", 1, false, true, true)]
    [InlineData("0000", 0, true, false, false)]
    [InlineData("0000", 8, true, true, false)]
    public async Task PonteHETransistorSoEncaminhamSecoesDaBordaParaDentro(string estados, int indice, bool ligar, bool ligado, bool encaminha)
    {
        // Both calls share one Ambiente and so one output. The type number in each expected line
        // (1 or 2) keeps the two runs apart.
        using var ambiente = new Ambiente();

        Assert.Equal(encaminha, await AlternarSecao(ambiente, typeof(PonteH), 1, estados, indice, ligar, ligado));
        Assert.Equal(encaminha, await AlternarSecao(ambiente, typeof(Transistor), 2, estados, indice, ligar, ligado));
    }

    /// <summary>
    /// These models pass the toggle through even for "0100" at index 0, a case that PonteH and
    /// Transistor refuse.
    /// </summary>
    [Theory]
    [InlineData(typeof(Nenhum), 0)]
    [InlineData(typeof(Manual), 4)]
    public async Task OsOutrosModelosEncaminhamTodaSecao(Type tipoModelo, byte tipo)
    {
        using var ambiente = new Ambiente();

        Assert.True(await AlternarSecao(ambiente, tipoModelo, tipo, "0100", 0, true, false));
    }

    /// <summary>
    /// Each row gives the line written for the model's own command. Nenhum sends the PonteH
    /// command, and Manual goes through the manual litre command, which is logged without a type
    /// number.
    /// </summary>
    [Theory]
    [InlineData(typeof(Nenhum), 0, "controlador do tipo 0: comando ComandoPulverizacaoPonteH")]
    [InlineData(typeof(PonteH), 1, "controlador do tipo 1: comando ComandoPulverizacaoPonteH")]
    [InlineData(typeof(Transistor), 2, "controlador do tipo 2: comando ComandoPulverizacaoTransistor")]
    [InlineData(typeof(Manual), 4, "transistor manual: potência 100%")]
    public async Task OperacoesChegamAoServicoDoControladorEFalhasSaoMostradas(Type tipoModelo, byte tipo, string comando)
    {
        using var ambiente = new Ambiente();
        var modelo = await Inicializar(ambiente, tipoModelo, tipo);

        modelo.ComandoAlterarComando.Execute(null);
        await ambiente.EsperarLinha(comando);
        // Each operation must produce its line from the machine's Executar. The line comes only
        // when the device matches and the type is in Controladores.
        foreach (var (operacao, linha) in new[]
        {
            (modelo.ComandoAlterarStatus, "status True"), (modelo.ComandoAlterarCorteSecao, "corte de seção"),
            (modelo.ComandoAlterarParametros, "parâmetros"), (modelo.ComandoAlterarContorno, "contorno"),
            (modelo.ComandoAlterarLinha, "linha"), (modelo.ComandoAlterarReta, "reta"),
            (modelo.ComandoPausarLinha, "linha pausada"), (modelo.ComandoCancelarLinha, "linha cancelada"),
        })
        {
            operacao.Execute(null);
            await ambiente.EsperarLinha($"maquina: controlador do tipo {tipo}: {linha}");
        }

        // Removing the type directly makes the next request fail in Executar with
        // ControladorNaoInicializado. The model must show this as a warning.
        ambiente.Maquina.Controladores.TryRemove(Ambiente.Tipo(tipo), out _);
        modelo.ComandoAlterarLinha.Execute(null);
        await ambiente.EsperarLinha("Warning: Alterar linha: ControladorNaoInicializado");
    }

    /// <summary>
    /// A null power is sent as 100%. Direita maps to the clockwise flag and Esquerda to the
    /// anticlockwise one.
    /// </summary>
    [Theory]
    [InlineData(null, true, "potência 100%, horário True, anti-horário False, 5 s")]
    [InlineData(40f, false, "potência 40%, horário False, anti-horário True, 5 s")]
    public async Task ComandoManualEnviaPotenciaDirecaoETempo(float? potencia, bool direita, string linha)
    {
        using var ambiente = new Ambiente();
        var modelo = await Inicializar<Manual>(ambiente, 4);
        (modelo.Potencia, modelo.Direita, modelo.Esquerda, modelo.Tempo) = (potencia, direita, !direita, 5);

        modelo.ComandoAlterarComando.Execute(null);

        await ambiente.EsperarLinha($"maquina: transistor manual: {linha}\nInfo: : Ok");
    }

    [Fact]
    public async Task TelaDeConfiguracaoInicializaOControladorSoQuandoNaoHaUm()
    {
        using var ambiente = new Ambiente();
        ambiente.Cadastrar(1);
        var tela = ambiente.Obter<ModeloApresentacaoConfiguracaoPulverizacao<PonteH>>();

        _ = ambiente.Host.Abrir<ModeloApresentacaoConfiguracaoPulverizacao<PonteH>, Void, Void>(Void.Value);
        await Ambiente.Esperar(() => tela.ModeloAplicacaoControladorPulverizacao.Controlador is not null);
        await ambiente.Host.Navegacao.PopAsync(tela);
        _ = ambiente.Host.Abrir<ModeloApresentacaoConfiguracaoPulverizacao<PonteH>, Void, Void>(Void.Value);

        // Split gives one more piece than there are occurrences, so skipping the first piece
        // counts them. Exactly one "inicializado" means reopening the screen found the controller
        // already loaded and did not initialise it again.
        Assert.Single(ambiente.Saida.ToString().Split("inicializado")[1..]);
    }

    /// <summary>
    /// A session of device 1 with the given session number and work, carrying only the
    /// TempoTrabalhado indicator.
    /// </summary>
    private static SessaoDeTrabalho Sessao(int valor, int trabalho, float tempoTrabalhado)
        => new(new(new IdentidadeDispositivo(1), valor), new(trabalho),
            new([new ValorIndicador(FabricaIdentidadeIndicadorPulverizacao.TempoTrabalhado, tempoTrabalhado)]));

    private static async Task<T> Inicializar<T>(Ambiente ambiente, byte tipo) where T : ModeloAplicacaoControladorPulverizacao
        => (T)await Inicializar(ambiente, typeof(T), tipo);

    /// <summary>
    /// Lays out the devices (then <paramref name="preparar"/>), runs ComandoInicializar and waits
    /// until the other sessions were summed, the last step of every model's initialisation.
    /// </summary>
    private static async Task<ModeloAplicacaoControladorPulverizacao> Inicializar(Ambiente ambiente, Type tipoModelo, byte tipo, int secoes = 4, Action preparar = null)
    {
        // Cadastrar runs before the model is resolved and before ComandoInicializar, because the
        // machine refuses initialisation when either device is missing.
        ambiente.Cadastrar(tipo, secoes);
        preparar?.Invoke();
        var modelo = (ModeloAplicacaoControladorPulverizacao)ambiente.Host.Servicos.GetService(tipoModelo);
        modelo.ComandoInicializar.Execute(null);
        // TrabalhoTotal is set last in every model's initialisation, so once it is not null the
        // other state can be asserted.
        await Ambiente.Esperar(() => modelo.TrabalhoTotal is not null);
        return modelo;
    }

    /// <summary>
    /// Lays out the controller's status and sections ('1' on), asks for section <paramref name="indice"/>
    /// (named indice + 1) to turn on or off, and answers whether the request reached the machine.
    /// A section cut sent after it marks that the request was handled.
    /// </summary>
    private static async Task<bool> AlternarSecao(Ambiente ambiente, Type tipoModelo, byte tipo, string estados, int indice, bool ligar, bool ligado)
    {
        // The string length sets the number of sections, so "01" builds a two-section controller.
        var modelo = await Inicializar(ambiente, tipoModelo, tipo, estados.Length);
        var status = ambiente.Maquina.Controladores[Ambiente.Tipo(tipo)];
        status.Status = ligado;
        for (var i = 0; i < estados.Length; i++)
        {
            status.Secoes[i].Status = estados[i] == '1';
        }

        await ambiente.Maquina.PublicarControlador(Ambiente.Tipo(tipo));
        // The machine finds the section by name only, so the width and local given here do not
        // affect the match. Its sections are named "1" to "n".
        modelo.ComandoAlterarStatusSecao.Execute(new ConfiguracaoSecao(default, new Metre(3), (indice + 1).ToString(), ligar, false));
        modelo.ComandoAlterarCorteSecao.Execute(null);
        await ambiente.EsperarLinha($"controlador do tipo {tipo}: corte de seção");
        // The machine writes "seção N on/off" only after the request passed its checks. A missing
        // line means the model did not forward it.
        return ambiente.Saida.ToString().Contains($"controlador do tipo {tipo}: seção {indice + 1} {ligar}");
    }
}
