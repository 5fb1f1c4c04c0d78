using System.Diagnostics;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Microcontroladores.Dados;
using Solribex.Presentation.View;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Pulverizacao.Tests;

public class TesteDeCalibracaoTests
{
    private static IdentidadeComponente Componente(int valor) => new(new IdentidadeMicrocontrolador(1), valor);

    /// <summary>
    /// Opens the screen as the host does, for a test of 100 L/ha at 10 km/h, 1 min, 8 nozzles.
    /// </summary>
    private static ModeloApresentacaoTesteDeCalibracao Abrir(Ambiente ambiente, byte tipo, out Task aberta)
    {
        aberta = ambiente.Host.Abrir<ModeloApresentacaoTesteDeCalibracao, IdentidadeTipoControlador, Solribex.Void>(Ambiente.Tipo(tipo));
        var tela = ambiente.Obter<ModeloApresentacaoTesteDeCalibracao>();
        tela.DoseTeorica = 100;
        tela.VelocidadeSimulada = 10;
        tela.TempoTeste = 1;
        tela.QuantidadeDeBicos = 8;
        return tela;
    }

    /// <summary>
    /// Type 2 uses the lowest flow controller and type 1 the highest: its K is loaded, its flow
    /// gives the dose and error, and starting closes the magneto and general valves and commands
    /// the flow of 100 L/ha at 10 km/h over 4 × 3 m to it; no sample is averaged yet.
    /// </summary>
    [Theory]
    [InlineData(1, 2, 650, 11, "ponte H {0}: potência 100%, horário False, anti-horário True")]
    [InlineData(2, 1, 600, 21, "transistor {0}: potência 0%")]
    public async Task CarregaOKDoControladorPrincipalCalculaADoseEComandaOFluxo(byte tipo, int principal, float k, int magneto, string fechada)
    {
        using var ambiente = new Ambiente();
        var dispositivo = ambiente.Cadastrar(tipo);
        dispositivo.ComponenteMagneto1.IdentidadeComponente = Componente(magneto);
        dispositivo.ComponenteTeorico2.IdentidadeComponente = Componente(magneto + 2);
        ambiente.Maquina.ControladoresFluxo[Componente(principal)].SetPoint = 19;
        ambiente.Maquina.ControladoresFluxo[Componente(3 - principal)].SetPoint = 5;
        var tela = Abrir(ambiente, tipo, out _);

        await Ambiente.Esperar(() => tela.PulsosAtuais == k);
        await Ambiente.Esperar(() => tela.DoseReal == 95 && tela.ErroDaDose == 5);

        tela.ComandoIniciarTest.Execute(null);

        await ambiente.EsperarLinha($"maquina: controlador de fluxo {principal}: 20 L/min");
        Assert.Contains("maquina: " + string.Format(fechada, magneto), ambiente.Saida.ToString());
        Assert.Contains("maquina: " + string.Format(fechada, magneto + 2), ambiente.Saida.ToString());
        Assert.Equal(20, tela.LitrosTeorico);
        await Ambiente.Esperar(() => tela.LitrosAtuais == 20);
        Assert.Equal(0, tela.LitrosMedio);
    }

    /// <summary>
    /// After 5 s of stable flow the collection starts and averages the samples; two collections
    /// give the new K = 650 × (20 L/min × 1 min / 8 nozzles) / mean(1.5, 2.5) = 812.5, which
    /// saving writes to the flow controller. Stopping sends the empty flow command and closes the
    /// section valves; back then warns once and leaves on the second press.
    /// </summary>
    [Fact]
    public async Task CalibracaoColetaSalvaONovoKParaEAvisaAoVoltar()
    {
        using var ambiente = new Ambiente();
        ambiente.Cadastrar(1).Secoes[0].ComponenteTeorico0.IdentidadeComponente = Componente(14);
        var tela = Abrir(ambiente, 1, out var aberta);
        await Ambiente.Esperar(() => tela.PulsosAtuais == 650);
        var coleta = Stopwatch.StartNew();
        var avisos = 0;
        tela.ShowPopupIniciarColeta = new SynchronizedCommand(coleta.Stop);
        tela.ShowPopupNaoSalvou = new SynchronizedCommand(() => avisos++);

        tela.ComandoIniciarTest.Execute(null);
        await Ambiente.Esperar(() => !coleta.IsRunning && tela.LitrosMedio == 20);
        Assert.True(coleta.Elapsed >= TimeSpan.FromSeconds(4.9));

        // The host's context posts to the thread pool, so the second collection waits until the
        // first one has worked out its K.
        tela.MlColetado = 1500;
        tela.ComandoAddColeta.Execute(null);
        await Ambiente.Esperar(() => tela.NewPulsos > 0);
        tela.MlColetado = 2500;
        tela.ComandoAddColeta.Execute(null);
        await Ambiente.Esperar(() => tela.NewPulsos == 812.5f);

        Assert.Equal(2f, tela.MediaLitrosColetados);

        tela.ComandoSalvarNewPulsos.Execute(null);
        await Ambiente.Esperar(() => tela.PulsosAtuais == 812.5f);
        Assert.Equal(812.5f, ambiente.Maquina.ControladoresFluxo[Componente(2)].Configuracao.FlowmeterK);

        tela.ComandoPararTest.Execute(null);
        await ambiente.EsperarLinha("maquina: controlador de fluxo 2: 0 L/min");
        await ambiente.EsperarLinha("maquina: ponte H 14: potência 100%, horário False, anti-horário True");
        await Ambiente.Esperar(() => tela.TestCompleted);

        tela.ComandoVoltar.Execute(null);
        Assert.Equal(1, avisos);
        Assert.False(aberta.IsCompleted);
        tela.ComandoVoltar.Execute(null);
        await Ambiente.Esperar(() => aberta.IsCompleted);
        Assert.Equal(1, avisos);
    }

    /// <summary>
    /// Left and opened again, the screen runs its test again; saving once the collection has
    /// started stops the test as stopping does, and ends the collection.
    /// </summary>
    [Fact]
    public async Task ReabertaColetaDeNovoESalvarDuranteAColetaEncerraAColeta()
    {
        using var ambiente = new Ambiente();
        ambiente.Cadastrar(1);
        var tela = Abrir(ambiente, 1, out var aberta);
        await Ambiente.Esperar(() => tela.PulsosAtuais == 650);
        tela.ComandoVoltar.Execute(null);
        await Ambiente.Esperar(() => aberta.IsCompleted);
        tela = Abrir(ambiente, 1, out _);
        await Ambiente.Esperar(() => tela.PulsosAtuais == 650);
        tela.ComandoIniciarTest.Execute(null);
        await Ambiente.Esperar(() => tela.LitrosMedio == 20);

        tela.ComandoSalvar.Execute(null);
        await ambiente.EsperarLinha("maquina: controlador de fluxo 2: 0 L/min");
        await Task.Delay(600);

        Assert.Equal((byte)EstadoCalibracao.Finalizado, tela.EnumEstadoCalibracao);
    }

    /// <summary>
    /// The new K is zero before any collection and without a measured flow, and not a number when
    /// the only collection is empty: adding a collection shows the error dialog for zero, saving
    /// shows it for each and leaves the controller's K as it was.
    /// </summary>
    [Fact]
    public async Task NovoKZeroOuIndefinidoMostraOErroENaoESalvo()
    {
        using var ambiente = new Ambiente();
        ambiente.Cadastrar(1);
        var tela = Abrir(ambiente, 1, out _);
        await Ambiente.Esperar(() => tela.PulsosAtuais == 650);
        int Avisos(string valor) => ambiente.Saida.ToString()
            .Split("Error: Erro: O Valor de Pulsos Por Litros deu Negativo/Zero: " + valor + Environment.NewLine).Length - 1;

        tela.ComandoSalvarNewPulsos.Execute(null);
        await Ambiente.Esperar(() => Avisos("0") == 1);
        tela.ComandoAddColeta.Execute(null);
        await Ambiente.Esperar(() => float.IsNaN(tela.NewPulsos));
        tela.ComandoSalvarNewPulsos.Execute(null);
        await Ambiente.Esperar(() => Avisos("NaN") == 1);
        tela.MlColetado = 1500;
        tela.ComandoAddColeta.Execute(null);
        await Ambiente.Esperar(() => Avisos("0") == 2);

        Assert.Equal(650, tela.PulsosAtuais);
        Assert.Equal(650, ambiente.Maquina.ControladoresFluxo[Componente(2)].Configuracao.FlowmeterK);
    }
}
