/*
 * Presentation model for a screen where controller tuning values are edited and saved, with Back
 * and Save commands for the view. Save copies the four editable values (proportional, integral,
 * derivative and dead zone) into the active parameters, asks the shared application model to apply
 * them and runs its finish command. It then pauses, finishes this screen and ends the process.
 * Back only pops the screen from navigation. Each settable property raises a change notification
 * only when its value actually changes.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;
using System.Threading;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Pulverizacao;

public class ModeloApresentacaoConfiguracoesDoFluxometro : PresentationModelBase<Void, Void>
{
    private readonly NavigationController navigationController;
    private readonly Bus bus;
    private readonly MessageDialog messageDialog;

    /// <summary>
    /// Shared application model that holds both the active and the editable parameter sets; it is
    /// assigned once in the constructor.
    /// </summary>
    private ModeloAplicacaoControladorPulverizacaoPonteH? modeloAplicacaoControladorPulverizacaoPonteH;

    private ICommand? comandoVoltar;
    private ICommand? comandoSalvar;
    private bool ccc = false;

    private bool showVoltar = true;

    public ModeloApresentacaoConfiguracoesDoFluxometro(
        Bus bus,
        MessageDialog messageDialog,
        SynchronizationContext synchronizationContext,
        NavigationController navigationController,
        ModeloAplicacaoControladorPulverizacaoPonteH modeloAplicacaoControladorPulverizacaoPonteH)
    {
        this.bus = bus;
        this.messageDialog = messageDialog;
        SynchronizationContext = synchronizationContext;
        this.navigationController = navigationController;

        ModeloAplicacaoControladorPulverizacaoPonteH = modeloAplicacaoControladorPulverizacaoPonteH;

        // Both commands wrap private async void handlers with asynchronous synchronization, so the
        // view binds to them without awaiting any result.
        ComandoVoltar = new SynchronizedCommand(FuncaoVoltar, SynchronizationBehavior.Asynchronous, true);
        ComandoSalvar = new SynchronizedCommand(FuncaoSalvarParametrosFluxometro, SynchronizationBehavior.Asynchronous, true);
    }

    public ModeloAplicacaoControladorPulverizacaoPonteH? ModeloAplicacaoControladorPulverizacaoPonteH
    {
        get => modeloAplicacaoControladorPulverizacaoPonteH;
        set
        {
            // The equality guard stops a notification for an unchanged value, which keeps bound
            // views from refreshing for nothing.
            if (Equals(modeloAplicacaoControladorPulverizacaoPonteH, value)) return;
            modeloAplicacaoControladorPulverizacaoPonteH = value;
            OnPropertyChanged(nameof(ModeloAplicacaoControladorPulverizacaoPonteH));
        }
    }

    public ICommand? ComandoVoltar
    {
        get => comandoVoltar;
        set
        {
            if (Equals(comandoVoltar, value)) return;
            comandoVoltar = value;
            OnPropertyChanged(nameof(ComandoVoltar));
        }
    }

    public ICommand? ComandoSalvar
    {
        get => comandoSalvar;
        set
        {
            if (Equals(comandoSalvar, value)) return;
            comandoSalvar = value;
            OnPropertyChanged(nameof(ComandoSalvar));
        }
    }

    public SynchronizationContext SynchronizationContext { get; }

    public bool Ccc
    {
        get => ccc;
        set
        {
            if (ccc == value) return;
            ccc = value;
            OnPropertyChanged(nameof(Ccc));
        }
    }

    public bool ShowVoltar
    {
        get => showVoltar;
        set
        {
            if (showVoltar == value) return;
            showVoltar = value;
            OnPropertyChanged(nameof(ShowVoltar));
        }
    }

    /// <summary>
    /// Neither lifecycle hook does any work; the screen takes a Void input and yields a Void
    /// output.
    /// </summary>
    protected override Task OnRunFinishing()
    {
        return Task.CompletedTask;
    }

    protected override Task OnRunStarting(Void input)
    {
        return Task.CompletedTask;
    }

    private async void FuncaoVoltar()
    {
        // Removes this screen from the navigation stack, returning to whatever screen pushed it.
        await navigationController.PopAsync(this).WithSync();
    }

    private async void FuncaoSalvarParametrosFluxometro()
    {
            // With no controller attached, the save returns before anything is copied or sent.
            if (ModeloAplicacaoControladorPulverizacaoPonteH.Controlador == null) return;

            // The editable values are copied into the active parameters before the apply call, so
            // that call reads the new values.
            ModeloAplicacaoControladorPulverizacaoPonteH.Parametros.Proporcional = ModeloAplicacaoControladorPulverizacaoPonteH.ParametrosEditavel.Proporcional;
            ModeloAplicacaoControladorPulverizacaoPonteH.Parametros.Integral = ModeloAplicacaoControladorPulverizacaoPonteH.ParametrosEditavel.Integral;
            ModeloAplicacaoControladorPulverizacaoPonteH.Parametros.Derivativa = ModeloAplicacaoControladorPulverizacaoPonteH.ParametrosEditavel.Derivativa;
            ModeloAplicacaoControladorPulverizacaoPonteH.Parametros.ZonaMorta = ModeloAplicacaoControladorPulverizacaoPonteH.ParametrosEditavel.ZonaMorta;

            // Awaited so the finish command below runs only after the parameters have been
            // applied.
            await ModeloAplicacaoControladorPulverizacaoPonteH.AlterarParametrosPulverizacao().WithSync();

            ModeloAplicacaoControladorPulverizacaoPonteH.ComandoFinalizar.Execute(null);

            // Waits one second without resuming on the synchronization context, then finishes this
            // screen on it.
            await Task.Delay(1000).NoSync();
            await Finish(Void.Value).WithSync();

            // Ends the whole process with exit code 0 once the screen has finished.
            Environment.Exit(0);

            ModeloAplicacaoControladorPulverizacaoPonteH.ComandoInicializar.Execute(null);
        }
    }
