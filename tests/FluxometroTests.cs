/*
 * Drives the flowmeter settings screen in two ways. The first test runs the Exemplo program as a
 * child process, feeds it commands on standard input, and checks its printed log for the gains and
 * the controller shutdown. The second works in process through the Ambiente host. It checks that
 * going back completes the screen's run and leaves the navigation stack empty.
 */
using System.Diagnostics;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Pulverizacao.Tests;

public class FluxometroTests
{
    /// <summary>
    /// Saving ends the process, so this runs the example as a person would and reads what it printed.
    /// </summary>
    [Fact]
    public async Task SalvarEnviaOsGanhosFinalizaOControladorEEncerraOProcesso()
    {
        // Argument 1 selects the controller type, which the expected log lines report as
        // "controlador do tipo 1".
        using var exemplo = Process.Start(new ProcessStartInfo("dotnet", [Path.Combine(AppContext.BaseDirectory, "Exemplo.dll"), "1"])
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        });
        // Reading starts before any input is written, so the child cannot stall on a full output
        // pipe. The task is awaited only after the process has exited.
        var impresso = exemplo.StandardOutput.ReadToEndAsync();
        try
        {
            // Order matters: the flowmeter screen line comes first, then the four editable gains,
            // then ComandoSalvar. The save is what ends the process.
            foreach (var linha in new[]
            {
                "BtnConfigOperador",
                "ComandoVoltar",
                "> ModeloAplicacaoControladorPulverizacaoPonteH",
                "ComandoInicializar",
                "> ModeloApresentacaoConfiguracoesDoFluxometro",
                "ModeloAplicacaoControladorPulverizacaoPonteH.ParametrosEditavel.Proporcional=2",
                "ModeloAplicacaoControladorPulverizacaoPonteH.ParametrosEditavel.Integral=0.5",
                "ModeloAplicacaoControladorPulverizacaoPonteH.ParametrosEditavel.Derivativa=0.1",
                "ModeloAplicacaoControladorPulverizacaoPonteH.ParametrosEditavel.ZonaMorta=3",
                "ComandoSalvar",
            })
            {
                await exemplo.StandardInput.WriteLineAsync(linha);
            }

            await exemplo.StandardInput.FlushAsync();
            // The process gets 60 seconds to exit. A timeout fails the assertion, and the finally
            // block still stops the child.
            Assert.True(exemplo.WaitForExit(60_000));
        }
        finally
        {
            exemplo.Kill();
        }

        Assert.Equal(0, exemplo.ExitCode);
        var texto = await impresso;
        // Each gain must appear in the log exactly as typed in the input, for example 0.5 stays
        // 0.5.
        Assert.Contains("maquina: controlador do tipo 1: parâmetros Proporcional=2, Integral=0.5, Derivativa=0.1, ZonaMorta=3", texto);
        Assert.Contains("maquina: controlador do tipo 1: finalizado", texto);
    }

    [Fact]
    public async Task VoltarFechaATela()
    {
        using var ambiente = new Ambiente();
        // The returned task completes only when the screen closes, so it is kept here and awaited,
        // with a 10 second limit, after Voltar.
        var execucao = ambiente.Host.Abrir<ModeloApresentacaoConfiguracoesDoFluxometro, Void, Void>(Void.Value);

        ambiente.Obter<ModeloApresentacaoConfiguracoesDoFluxometro>().ComandoVoltar.Execute(null);

        await execucao.WaitAsync(TimeSpan.FromSeconds(10));
        // An empty top means the screen was removed and nothing else was left stacked.
        Assert.Null(ambiente.Host.Navegacao.Top);
    }
}
