using Solribex.Hospedeiro;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using Solribex.Maquina.Controladores.ModeloAplicacao.Pulverizacao.DependencyInversion;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Maquina.Simulada;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Pulverizacao.Tests;

/// <summary>
/// The module composed through the host stand-in, as the example composes it, with the machine
/// stand-in behind the bus and what the dialogs and the machine write.
/// </summary>
public sealed class Ambiente : IDisposable
{
    public Ambiente() => Host = new HospedeiroSimulado(new ControladorModeloAplicacaoPulverizacao(), Saida);

    public HospedeiroSimulado Host { get; }

    public MaquinaSimulada Maquina => Host.Maquina;

    public SaidaRegistrada Saida { get; } = new();

    public static IdentidadeTipoControlador Tipo(byte valor) => new(FabricaIdentidadeTipoAplicacao.Pulverizacao, valor);

    public T Obter<T>() => Host.Obter<T>();

    /// <summary>
    /// Waits for asynchronous work to reach the expected state, failing after the deadline.
    /// </summary>
    public static async Task Esperar(Func<bool> condicao, double segundos = 10)
    {
        var limite = DateTime.UtcNow.AddSeconds(segundos);
        while (!condicao())
        {
            if (DateTime.UtcNow > limite)
            {
                Assert.Fail("The expected state was not reached in time.");
            }

            await Task.Delay(20);
        }
    }

    /// <summary>
    /// Waits until the dialogs or the machine wrote a line containing <paramref name="texto"/>.
    /// </summary>
    public Task EsperarLinha(string texto, double segundos = 10) => Esperar(() => Saida.ToString().Contains(texto), segundos);

    public void Dispose() => Host.Dispose();
}
