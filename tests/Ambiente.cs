using Solribex.Hospedeiro;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloPulverizacao.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using Solribex.Maquina.Controladores.ModeloAplicacao.Pulverizacao.DependencyInversion;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosAplicando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Maquina.Simulada;
using Solribex.Mathematics.Model.Dimensions.Length;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Pulverizacao.Tests;

/// <summary>
/// The module composed through the host stand-in, as the example composes it, with the machine
/// stand-in behind the bus and what the dialogs and the machine write.
/// </summary>
public sealed class Ambiente : IDisposable
{
    private static readonly StringWriter Erros = new();
    private static readonly TextWriter ErrosSincronizados = TextWriter.Synchronized(Erros);

    /// <summary>
    /// The framework writes a command's failure to the standard error, which the tests keep.
    /// </summary>
    static Ambiente() => Console.SetError(ErrosSincronizados);

    public Ambiente() => Host = new HospedeiroSimulado(new ControladorModeloAplicacaoPulverizacao(), Saida);

    public HospedeiroSimulado Host { get; }

    public MaquinaSimulada Maquina => Host.Maquina;

    public SaidaRegistrada Saida { get; } = new();

    public static IdentidadeTipoControlador Tipo(byte valor) => new(FabricaIdentidadeTipoAplicacao.Pulverizacao, valor);

    public T Obter<T>() => Host.Obter<T>();

    /// <summary>
    /// Lays out in the machine's registry the applying device and a controlling device of the
    /// controller type with sections of 3 m, as the device setup creates them.
    /// </summary>
    public DispositivoControlando<ParametroTipoAplicacaoPulverizacao> Cadastrar(byte tipo, int secoes = 4)
    {
        var aplicando = new IdentidadeDispositivoAplicando(Maquina.Dispositivo, FabricaIdentidadeTipoAplicacao.Pulverizacao);
        Maquina.DispositivosAplicando[aplicando] = new() { Identidade = aplicando, Parametros = new() };
        var controlando = new DispositivoControlando<ParametroTipoAplicacaoPulverizacao>
        {
            Identidade = new IdentidadeDispositivoControlando(Maquina.Dispositivo, Tipo(tipo)),
            Secoes = [.. Enumerable.Range(0, secoes).Select(_ => new SecaoDispositivoControlando { Largura = new Metre(3) })],
            Parametros = new()
        };
        return Maquina.DispositivosControlando[controlando.Identidade] = controlando;
    }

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

    /// <summary>
    /// Whether a failure was written from inside <paramref name="metodo"/> (Class.Method).
    /// </summary>
    public static bool Falhou(string metodo)
    {
        lock (ErrosSincronizados) return Erros.ToString().Contains(metodo + "(");
    }

    public void Dispose() => Host.Dispose();
}
