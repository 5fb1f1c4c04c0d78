// Stand-in of the host's own section setup screen, which belongs to another module: it keeps the
// controller types it was run with and goes back on its back command.
using System.Windows.Input;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Apresentacao.ModeloApresentacao.GerenciarControladores;

public class ModeloApresentacaoConfiguracaoSecao : PresentationModelBase<IdentidadeTipoControlador[], Void>
{
    public ModeloApresentacaoConfiguracaoSecao(NavigationController navigationController)
        => ComandoVoltar = new SynchronizedCommand(() => navigationController.PopAsync(this));

    public IdentidadeTipoControlador[] IdentidadesTiposControlador { get; private set; }

    public ICommand ComandoVoltar { get; }

    protected override Task OnRunStarting(IdentidadeTipoControlador[] input)
    {
        IdentidadesTiposControlador = input;
        return Task.CompletedTask;
    }
}
