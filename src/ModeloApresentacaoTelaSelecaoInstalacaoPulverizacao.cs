/*
 * Implements the presentation model for a spraying setup menu: it receives a controller type
 * identity when the screen starts and opens one configuration screen per button. The constructor
 * turns each handler into a command, and the UI binds to those commands through the notifying
 * properties. OnRunStarting stores the incoming identity in a field that every navigation handler
 * reads. Most handlers build a new presenter from their factory and push it with that identity;
 * the spraying button chooses between two factories by the identity's value. Voltar pops this
 * screen off the navigation stack.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Solribex.Maquina.Apresentacao.ModeloApresentacao;
using Solribex.Maquina.Apresentacao.ModeloApresentacao.GerenciarControladores;
using Solribex.Maquina.Controladores.ModeloAplicacao;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Pulverizacao;

/// <summary>
/// Input is the controller type identity; output is Void, so closing this screen hands nothing back
/// to the caller.
/// </summary>
public class ModeloApresentacaoTelaSelecaoInstalacaoPulverizacao : PresentationModelBase<IdentidadeTipoControlador, Void>
{
    /// <summary>
    /// Shared by every handler: it pushes the target screens and pops this one.
    /// </summary>
    private readonly NavigationController navigationController;
    /// <summary>
    /// Each factory's Create is called on every button press, so each press builds and pushes a new
    /// presenter.
    /// </summary>
    private readonly Factory<PresenterBase<ModeloApresentacaoConfiguracaoControladorFluxoIncremental, IdentidadeTipoControlador, Void>> factoryApresentacaoConfiguracaoControladorFluxoIncremental;
    private readonly Factory<PresenterBase<ModeloApresentacaoTesteDeCalibracao, IdentidadeTipoControlador, Void>> factoryApresentacaoTesteDeCalibracao;
    private readonly Factory<PresenterBase<ModeloApresentacaoConfiguracaoDoOperador, IdentidadeTipoControlador, Void>> factoryApresentacaoConfiguracaoDoOperador;
    private readonly Factory<PresenterBase<ModeloApresentacaoSimularVelocidade, IdentidadeTipoControlador, Void>> factoryApresentacaoSimularVelocidade;
    /// <summary>
    /// Unlike the other factories, this presenter takes an array of identities as its input.
    /// </summary>
    private readonly Factory<PresenterBase<ModeloApresentacaoConfiguracaoSecao, IdentidadeTipoControlador[], Void>> fabricaApresentacaoConfiguracaoSecao;
    /// <summary>
    /// The two spraying factories take Void as input, so the identity is not passed to them; the
    /// controller type is fixed by the generic argument instead.
    /// </summary>
    private readonly Factory<PresenterBase<ModeloApresentacaoConfiguracaoPulverizacao<ModeloAplicacaoControladorPulverizacaoPonteH>, Void, Void>> factoryApresentacaoConfiguracaoPulverizacaoPonteH;
    private readonly Factory<PresenterBase<ModeloApresentacaoConfiguracaoPulverizacao<ModeloAplicacaoControladorPulverizacaoTransistor>, Void, Void>> factoryApresentacaoConfiguracaoPulverizacaoTransistor;

    //Commandos
    private ICommand comandoVoltar;
    private ICommand btnConfigPulverizacao;
    private ICommand btnConfigFLuxoIncremntal;
    private ICommand btnConfigOperador;
    private ICommand btnSimularTrabalho;
    private ICommand btnTesteCalibracao;
    private ICommand btnSessao;

    /// <summary>
    /// Starts as a new instance and is replaced in OnRunStarting; all navigation handlers read
    /// whatever value is here when the button is pressed.
    /// </summary>
    private IdentidadeTipoControlador identidadeTipoControlador = new IdentidadeTipoControlador();


    /// <summary>
    /// Stores the factories and builds all seven commands, so the bound properties are set before
    /// the screen runs.
    /// </summary>
    public ModeloApresentacaoTelaSelecaoInstalacaoPulverizacao(
                            NavigationController navigationController,
                            Factory<PresenterBase<ModeloApresentacaoConfiguracaoSecao, IdentidadeTipoControlador[], Void>> fabricaApresentacaoConfiguracaoSecao,
                            Factory<PresenterBase<ModeloApresentacaoConfiguracaoControladorFluxoIncremental, IdentidadeTipoControlador, Void>> factoryApresentacaoConfiguracaoControladorFluxoIncremental,
                            Factory<PresenterBase<ModeloApresentacaoConfiguracaoDoOperador, IdentidadeTipoControlador, Void>> factoryApresentacaoConfiguracaoDoOperador,
                            Factory<PresenterBase<ModeloApresentacaoSimularVelocidade, IdentidadeTipoControlador, Void>> factoryApresentacaoSimularVelocidade,
                            Factory<PresenterBase<ModeloApresentacaoTesteDeCalibracao, IdentidadeTipoControlador, Void>> factoryApresentacaoTesteDeCalibracao,
                            Factory<PresenterBase<ModeloApresentacaoConfiguracaoPulverizacao<ModeloAplicacaoControladorPulverizacaoPonteH>, Void, Void>> factoryApresentacaoConfiguracaoPulverizacaoPonteH,
                            Factory<PresenterBase<ModeloApresentacaoConfiguracaoPulverizacao<ModeloAplicacaoControladorPulverizacaoTransistor>, Void, Void>> factoryApresentacaoConfiguracaoPulverizacaoTransistor)
    {
        this.navigationController = navigationController;
        this.factoryApresentacaoConfiguracaoControladorFluxoIncremental = factoryApresentacaoConfiguracaoControladorFluxoIncremental;
        this.factoryApresentacaoConfiguracaoDoOperador = factoryApresentacaoConfiguracaoDoOperador;
        this.factoryApresentacaoSimularVelocidade = factoryApresentacaoSimularVelocidade;
        this.factoryApresentacaoTesteDeCalibracao = factoryApresentacaoTesteDeCalibracao;
        this.fabricaApresentacaoConfiguracaoSecao = fabricaApresentacaoConfiguracaoSecao;
        this.factoryApresentacaoConfiguracaoPulverizacaoPonteH = factoryApresentacaoConfiguracaoPulverizacaoPonteH;
        this.factoryApresentacaoConfiguracaoPulverizacaoTransistor = factoryApresentacaoConfiguracaoPulverizacaoTransistor;
        
        // Voltar and the spraying handler are async void and the other five return Task, so
        // SynchronizedCommand is built from both forms here.
        ComandoVoltar = new SynchronizedCommand(this.Voltar);
        BtnConfigPulverizacao = new SynchronizedCommand(FuncaoBtnConfigPulverizacao);
        BtnConfigFLuxoIncremntal = new SynchronizedCommand(FuncaoBtnConfigControladorFLuxoIncremental);
        BtnConfigOperador = new SynchronizedCommand(FuncaoBtnConfigOperador);
        BtnSimularTrabalho = new SynchronizedCommand(FuncaoBtnConfigSimularTrabalho);
        BtnTesteCalibracao = new SynchronizedCommand(FuncaoBtnTesteCalibracao);
        BtnSessao = new SynchronizedCommand(FuncaoBtnSessao);

    }

    // -- Propriedades Commandos
    public ICommand ComandoVoltar
    {
        get => this.comandoVoltar;
        set
        {
            // Reassigning the same command returns early, so no PropertyChanged event is raised.
            // All seven command properties follow this pattern.
            if (Equals(this.comandoVoltar, value)) { return; }
            this.comandoVoltar = value;
            // nameof keeps the event's property name in step with the property if it is renamed.
            this.OnPropertyChanged(nameof(this.ComandoVoltar));
        }
    }
    public ICommand BtnConfigPulverizacao
    {
        get => this.btnConfigPulverizacao;
        set
        {
            if (Equals(this.btnConfigPulverizacao, value)) { return; }
            this.btnConfigPulverizacao = value;
            this.OnPropertyChanged(nameof(this.BtnConfigPulverizacao));
        }
    }
    public ICommand BtnConfigFLuxoIncremntal
    {
        get => this.btnConfigFLuxoIncremntal;
        set
        {
            if (Equals(this.btnConfigFLuxoIncremntal, value)) { return; }
            this.btnConfigFLuxoIncremntal = value;
            this.OnPropertyChanged(nameof(this.BtnConfigFLuxoIncremntal));
        }
    }
    public ICommand BtnConfigOperador
    {
        get => this.btnConfigOperador;
        set
        {
            if (Equals(this.btnConfigOperador, value)) { return; }
            this.btnConfigOperador = value;
            this.OnPropertyChanged(nameof(this.BtnConfigOperador));
        }
    }
    public ICommand BtnSimularTrabalho
    {
        get => this.btnSimularTrabalho;
        set
        {
            if (Equals(this.btnSimularTrabalho, value)) { return; }
            this.btnSimularTrabalho = value;
            this.OnPropertyChanged(nameof(this.BtnSimularTrabalho));
        }
    }
    public ICommand BtnTesteCalibracao
    {
        get => this.btnTesteCalibracao;
        set
        {
            if (Equals(this.btnTesteCalibracao, value)) { return; }
            this.btnTesteCalibracao = value;
            this.OnPropertyChanged(nameof(this.BtnTesteCalibracao));
        }
    }
     public ICommand BtnSessao
    {
        get => this.btnSessao;
        set
        {
            if (Equals(this.btnSessao, value)) { return; }
            this.btnSessao = value;
            this.OnPropertyChanged(nameof(this.BtnSessao));
        }
    }

    // Métodos da Base
    protected override Task OnRunStarting(IdentidadeTipoControlador input)
    {
        // Holds the identity for later button presses; a later run replaces it with that run's
        // input.
        this.identidadeTipoControlador = input;
        return Task.CompletedTask;
    }
    /// <summary>
    /// Nothing is held that needs releasing, so finishing completes at once.
    /// </summary>
    protected override Task OnRunFinishing()
    {
        return Task.CompletedTask;
    }
    // Comandos
    private async void Voltar()
    {
        // Removes this screen from the navigation stack; the pop result is discarded.
        _ = await this.navigationController.PopAsync(this).WithSync();
    }

    private async void FuncaoBtnConfigPulverizacao()
    {
        // async void like Voltar, since this button is also built from a plain Action. Only the
        // H-bridge (1) and transistor (2) types have a configuration screen; others do nothing.
        switch (this.identidadeTipoControlador.Valor)
        {
            case 1:
                // The pushed screen gets Void.Value, not the stored identity: with Valor 1 the
                // H-bridge screen opens with no input from this screen.
                _ = await this.navigationController.PushAsync(this.factoryApresentacaoConfiguracaoPulverizacaoPonteH.Create(), Void.Value).WithSync();
                break;
            case 2:
                // With Valor 2 the transistor variant opens the same way; Valor 3, for example,
                // matches no case and leaves the user on this screen.
                _ = await this.navigationController.PushAsync(this.factoryApresentacaoConfiguracaoPulverizacaoTransistor.Create(), Void.Value).WithSync();
                break;
        }
    }
        
    private async Task FuncaoBtnConfigControladorFLuxoIncremental()
    {
        // The incremental flow screen gets the identity received in OnRunStarting, so it works on
        // the same controller type as this menu.
        _ = await this.navigationController.PushAsync(this.factoryApresentacaoConfiguracaoControladorFluxoIncremental.Create(), this.identidadeTipoControlador).WithSync();
    }

    private async Task FuncaoBtnConfigOperador()
    {
        // Forwards the stored identity, as the other single-identity screens do.
        _ = await this.navigationController.PushAsync(this.factoryApresentacaoConfiguracaoDoOperador.Create(), this.identidadeTipoControlador).WithSync();
    }

    private async Task FuncaoBtnConfigSimularTrabalho()
    {
        // The simulation screen is built from the speed simulation factory and also gets the
        // stored identity.
        _ = await this.navigationController.PushAsync(this.factoryApresentacaoSimularVelocidade.Create(), this.identidadeTipoControlador).WithSync();
    }

    private async Task FuncaoBtnSessao()
    {
        // The section presenter expects an array, so the single stored identity is wrapped in a
        // one-element array; its receiver sees Length 1.
        _ = await this.navigationController.PushAsync(this.fabricaApresentacaoConfiguracaoSecao.Create(), new[]{this.identidadeTipoControlador}).WithSync();
    }

    private async Task FuncaoBtnTesteCalibracao()
    {
        // Opens calibration testing for the stored identity; the result is discarded, as in the
        // other handlers.
        _ = await this.navigationController.PushAsync(this.factoryApresentacaoTesteDeCalibracao.Create(), this.identidadeTipoControlador).WithSync();
    }
}
