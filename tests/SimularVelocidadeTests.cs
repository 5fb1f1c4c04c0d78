/*
 * Exercises the work-simulation screen against the Ambiente's simulated machine. The flow
 * controller at component 1 receives the SetPoint the screen sends, and the screen also reads that
 * SetPoint back as the measured flow when the test writes it. Each test registers a device of type
 * 1 (H-bridge outputs) or type 2 (transistor outputs) and opens the screen. It then waits for the
 * screen's four sections before issuing commands. Valve changes are checked through lines in
 * Ambiente.Saida and flow through SetPoint.
 */
using static Solribex.Maquina.Controladores.ModeloAplicacao.Pulverizacao.Tests.TelasConfiguracaoTests;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Pulverizacao.Tests;

public class SimularVelocidadeTests
{
    /// <summary>
    /// All four section statuses must be present before any section command runs. The width
    /// arithmetic in these tests assumes four sections of 3 m, 12 m in total.
    /// </summary>
    private static async Task<ModeloApresentacaoSimularVelocidade> AbrirComSecoes(Ambiente ambiente, byte tipo)
    {
        var tela = Abrir<ModeloApresentacaoSimularVelocidade>(ambiente, tipo);
        await Ambiente.Esperar(() => tela.StatusDasSessoes.Count == 4);
        return tela;
    }

    // The general valve is the output before the first section valve.
    [Theory]
    [InlineData(1, 15, "ponte H {0}: potência 100%, horário True", "ponte H {0}: potência 100%, horário False")]
    [InlineData(2, 23, "transistor {0}: potência 100%", "transistor {0}: potência 0%")]
    public async Task SimulaTrabalhoComAsValvulasDoTipo(byte tipo, int primeira, string aberta, string fechada)
    {
        using var ambiente = new Ambiente();
        ambiente.Cadastrar(tipo);
        // SetPoint on this controller is both what the screen writes and, when the test sets it,
        // the flow the screen reads as real.
        var controlador = ambiente.Maquina.ControladoresFluxo[Componente(1)];
        var tela = await AbrirComSecoes(ambiente, tipo);

        // Starting opens every section. Waiting for output primeira + 3 (18 for type 1, 26 for
        // type 2) means the last of the four is open. By then the general valve at primeira - 1
        // (14 or 22) must already be logged.
        tela.ComandoIniciarVelocidadeSimulada.Execute(null);
        await ambiente.EsperarLinha(string.Format(aberta, primeira + 3));
        Assert.Contains(string.Format(aberta, primeira - 1), ambiente.Saida.ToString());

        // 100 L/ha at 10 km/h over 12 m open is 100 × 10 ÷ 3.6 × 60 / 10000 × 12 = 20 L/min.
        tela.DoseTeoricaLt = 100;
        tela.VelocidadeSimulada = 10;
        tela.ComandoVelocidadeSimulada.Execute(null);
        await Ambiente.Esperar(() => controlador.SetPoint == 20);
        // Only the dose changes, so the flow halves: 50 L/ha gives 10 L/min.
        tela.DoseTeoricaLt = 50;
        tela.ComandoSetDoseTeorica.Execute(null);
        await Ambiente.Esperar(() => controlador.SetPoint == 10);

        // Closing the first section leaves 9 m open: 50 × 10 ÷ 3.6 × 60 / 10000 × 9 = 7.5 L/min.
        tela.ComandoAlterarStatusSecao.Execute(tela.StatusDasSessoes[0]);
        await ambiente.EsperarLinha(string.Format(fechada, primeira));
        await Ambiente.Esperar(() => controlador.SetPoint == 7.5f);

        // The machine reports 6.75 L/min over the 9 m open: 45 L/ha, 10% under the dose.
        controlador.SetPoint = 6.75f;
        await Ambiente.Esperar(() => tela.DoseRealLt == 45);
        // The error is taken against the theoretic dose: (50 − 45) / 50 = 10%, compared to three
        // decimals.
        Assert.Equal(10, tela.ErroDaDose, 3);

        // Manual power 5 is sent straight through as SetPoint 5, with no dose arithmetic.
        tela.ComandoAlterarPonteciaManual.Execute(5f);
        await Ambiente.Esperar(() => controlador.SetPoint == 5);
        // A second start toggles the simulation off, so the flow drops to 0 and every section
        // closes.
        tela.ComandoIniciarVelocidadeSimulada.Execute(null);
        await Ambiente.Esperar(() => controlador.SetPoint == 0 && !tela.StatusDasSessoes.Any(s => s.Status));

        tela.ComandoAlterarPonteciaManual.Execute(5f);
        await Ambiente.Esperar(() => controlador.SetPoint == 5);
        // Leaving while manual power is set must also zero SetPoint and empty the navigation
        // stack.
        tela.ComandoVoltar.Execute(null);
        await Ambiente.Esperar(() => controlador.SetPoint == 0 && ambiente.Host.Navegacao.Top == null);
    }

    [Fact]
    public async Task RetornoCalibradoUsaALarguraTodaEAteMeioLitroADoseRealEhZero()
    {
        using var ambiente = new Ambiente();
        // With RetornoCalibrado set, the width counts every section whether open or closed.
        ambiente.Cadastrar(2).Parametros.RetornoCalibrado = true;
        var controlador = ambiente.Maquina.ControladoresFluxo[Componente(1)];
        var tela = await AbrirComSecoes(ambiente, 2);

        // Stopped, with every section closed, the flow still counts all 12 m: 101 L/ha at
        // 7.3 km/h gives 14.746 L/min, sent rounded to two decimals.
        tela.DoseTeoricaLt = 101;
        tela.VelocidadeSimulada = 7.3f;
        tela.ComandoVelocidadeSimulada.Execute(null);
        await Ambiente.Esperar(() => controlador.SetPoint == 14.75f);

        controlador.SetPoint = 0.75f;
        // Reading back, dose = L/min × 600 / (km/h × m), where 600 is 10000 m² per ha divided by
        // 1000/60 m per minute per km/h. Here 0.75 × 600 / (7.3 × 12) ≈ 5.137 L/ha.
        await Ambiente.Esperar(() => Math.Abs(tela.DoseRealLt - 0.75 * 600 / (7.3 * 12)) < 0.001);
        controlador.SetPoint = 0.5f;
        // A reading of 0.5 L/min shows both the dose and the flow as 0, where 0.75 above did not.
        await Ambiente.Esperar(() => tela.DoseRealLt == 0 && tela.LitrosPorMinutoReal == 0);
    }

    [Theory]
    [InlineData(1, "ponte H 14: potência 100%, horário False", "ponte H 15: potência 100%, horário True")]
    [InlineData(2, "transistor 22: potência 0%", "transistor 23: potência 100%")]
    public async Task ValvulaGeralInvertidaAbreAoContrarioDasSecoes(byte tipo, string geral, string secao)
    {
        using var ambiente = new Ambiente();
        // InverterValvula flips only the general valve. Type 1 logs output 14 with horário False
        // while section 15 has horário True. Type 2 keeps 22 at 0% while 23 is at 100%.
        ambiente.Cadastrar(tipo).Parametros.InverterValvula = true;
        var tela = await AbrirComSecoes(ambiente, tipo);

        tela.ComandoIniciarVelocidadeSimulada.Execute(null);

        await ambiente.EsperarLinha(secao);
        Assert.Contains(geral, ambiente.Saida.ToString());
    }
}
