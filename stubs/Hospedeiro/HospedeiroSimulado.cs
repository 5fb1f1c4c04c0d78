// Stand-in of the terminal application that loads this module: not the host itself, but the plain
// composition it would make (bus, machine stand-in, dialogs, navigation, synchronization context,
// its own section screen) before it adds the module's registrations.
using Microsoft.Extensions.DependencyInjection;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Infraestrutura.Dependency;
using Solribex.Maquina.Apresentacao.ModeloApresentacao.GerenciarControladores;
using Solribex.Maquina.Simulada;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Hospedeiro;

public sealed class HospedeiroSimulado : IDisposable
{
    private readonly ServiceProvider servicos;

    /// <summary>
    /// The machine and the dialogs both write their lines to <paramref name="saida"/>.
    /// </summary>
    public HospedeiroSimulado(ImmutableContainerBuilder modulo, TextWriter saida)
    {
        saida = TextWriter.Synchronized(saida);
        Bus = new Bus();
        Maquina = new MaquinaSimulada(Bus, saida);
        var colecao = new ServiceCollection()
            .AddSingleton(Bus)
            .AddSingleton(new MessageDialog(saida))
            .AddSingleton<NavigationController>()
            .AddSingleton(new SynchronizationContext())
            .AddTransient(typeof(Factory<>))
            .AddTransient(typeof(PresenterBase<,,>))
            .AddTransient<ModeloApresentacaoConfiguracaoSecao>();
        modulo.Populate(colecao);
        servicos = colecao.BuildServiceProvider();
    }

    public Bus Bus { get; }

    public MaquinaSimulada Maquina { get; }

    public IServiceProvider Servicos => servicos;

    public NavigationController Navegacao => Obter<NavigationController>();

    public T Obter<T>() => servicos.GetRequiredService<T>();

    /// <summary>
    /// Pushes a registered screen model with its input, as the host's menus do.
    /// </summary>
    public Task<TSaida> Abrir<TModelo, TEntrada, TSaida>(TEntrada entrada)
        where TModelo : PresentationModelBase<TEntrada, TSaida>
        => Navegacao.PushAsync(Obter<PresenterBase<TModelo, TEntrada, TSaida>>(), entrada);

    public void Dispose()
    {
        Maquina.Dispose();
        servicos.Dispose();
    }
}
