/*
 * Holds an application model constrained to ModeloAplicacaoControladorPulverizacao and hands the
 * bus, dialog, synchronization context and navigation controller to its base. During
 * initialization it runs the model's initialize command only when the model has no controller yet.
 */
using System;
using System.Threading.Tasks;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Presentation.View;
using System.Threading;
using Solribex.Framework.Aplicacao;
using Solribex.Infraestrutura.Dependency;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens;
using Solribex.Maquina.Cadastro.DominioControlador;
using Solribex.Maquina.Controladores.Mensagens;
using Solribex.Maquina.Mensagens;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Pulverizacao;

public class ModeloApresentacaoConfiguracaoPulverizacao<TModeloAplicacao> :
    ModeloApresentacaoConfiguracaoControlador
    where TModeloAplicacao : ModeloAplicacaoControladorPulverizacao
{
    public ModeloApresentacaoConfiguracaoPulverizacao
    (
        Bus bus,
        MessageDialog messageDialog,
        System.Threading.SynchronizationContext synchronizationContext,
        NavigationController navigationController,
        TModeloAplicacao modeloAplicacaoControladorPulverizacao) :
        base
        (
            bus,
            messageDialog,
            synchronizationContext,
            navigationController
        ) =>
        ModeloAplicacaoControladorPulverizacao = modeloAplicacaoControladorPulverizacao;

    /// <summary>
    /// Set once by the constructor and never replaced afterwards.
    /// </summary>
    public TModeloAplicacao ModeloAplicacaoControladorPulverizacao {get;}

    protected override Task Inicializando(Void input)
    {
        // An existing controller means initialization is skipped, so entering this view again does
        // not rerun the command; a null command is also skipped through the null-conditional call.
        if (ModeloAplicacaoControladorPulverizacao.Controlador == null)
        {
            ModeloAplicacaoControladorPulverizacao.ComandoInicializar?.Execute(null);
        }
        // Nothing here is awaited, so a completed task is returned.
        return Task.CompletedTask;
    }

}
