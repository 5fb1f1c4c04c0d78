using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloAplicacao;

/// <summary>
/// Screen model for a controller's configuration; its run starts with <see cref="Inicializando"/>.
/// The services it is built with are those its screens are built with; it keeps none itself.
/// </summary>
public abstract class ModeloApresentacaoConfiguracaoControlador : PresentationModelBase<Void, Void>
{
    protected ModeloApresentacaoConfiguracaoControlador(
        Bus bus,
        MessageDialog messageDialog,
        SynchronizationContext synchronizationContext,
        NavigationController navigationController)
    {
    }

    protected abstract Task Inicializando(Void input);

    protected override Task OnRunStarting(Void input) => Inicializando(input);
}
