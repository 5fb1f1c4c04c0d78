/*
 * Runs a flow-meter calibration test for the controlling device and works out a new
 * pulses-per-litre value. Starting a test switches the magnet outputs and the general valve off
 * and sends the main incremental flow controller a theoretical flow, computed from dose, simulated
 * speed and application width. Flow status notifications then update the real dose, the error and
 * the flows on the UI context. A one-shot 5 s timer, restarted whenever the filtered flow leaves a
 * ±0.3 band, switches on sample collection. Entered volumes are averaged into a new K that can be
 * saved to the controller. OnRunStarting must run first, because it picks the main controller and
 * registers the status handler.
 */
#nullable enable
#pragma warning disable CS1591
namespace Solribex.Maquina.Controladores.ModeloAplicacao.Pulverizacao;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;
using Solribex;
using Solribex.Threading;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Mathematics.Model;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloPulverizacao.TiposAplicacao;
using Solribex.Maquina.Controladores.ModeloAplicacao;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SaidasPonteH.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SaidasPonteH;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloFrequencia.ControladoresFluxoIncremental.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloFrequencia.ControladoresFluxoIncremental.Eventos;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloFrequencia.ControladoresFluxoIncremental;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SaidasTransistor;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SaidasTransistor.Dados;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosControlando;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes;
using Solribex.Maquina.Mensagens;
using Solribex.Maquina.Embarcado.Componentes.Mensagens;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Microcontroladores.Dados;
using Solribex.Presentation.View;


public class ModeloApresentacaoTesteDeCalibracao : ModeloApresentacaoConfiguracaoDispositivoControlando
{
    /// <summary>
    /// The UI context. Bound properties, sample accumulation and the timer callback all run through
    /// it, because bus notifications and timer ticks arrive on other threads.
    /// </summary>
    private readonly SynchronizationContext synchronizationContext;

    /// <summary>
    /// Raised only by the start-collection command. The class itself never starts collecting from
    /// this event.
    /// </summary>
    public event EventHandler? EventoTesteInicializado;

    private DisposableContainer? disposable;
    /// <summary>
    /// Fires once after 5000 ms because AutoReset is false. The status handler restarts it on every
    /// out-of-band sample, so it elapses only after 5 s without one, and its elapse turns
    /// collection on.
    /// </summary>
    private System.Timers.Timer timerTesteIniciar;
    private float velocidadeMs;
    /// <summary>
    /// Set by the timer callback. While it is true, samples accumulate and the ±0.3 band check is
    /// skipped. Stopping the test clears it as its last step.
    /// </summary>
    private bool iniciarColeta;
    /// <summary>
    /// The most recent filtered flow minus LitrosTeorico. It is written on the notification thread.
    /// </summary>
    private float diferenca;
    /// <summary>
    /// Count of collected samples. Together with somaAcumulada it gives LitrosMedio.
    /// </summary>
    private int contador;
    private float somaAcumulada;

    private ICommand? showPopupIniciarColeta;
    private ICommand? showPopupNaoSalvou;
    private ICommand? showPopupValorDiferente;
    private ICommand? showPopupZeroNegativo;
    private ICommand? comandoSalvarNewPulsos;
    private ICommand? comandoIniciarTest;
    private ICommand? comandoIniciarColetaTest;
    private ICommand? comandoPararTest;
    private ICommand? comandoAddColeta;
    /// <summary>
    /// Holds an EstadoCalibracao cast to byte. The code sets Estabilizando on start, Coletando on
    /// collection, and Finalizado on stop or save.
    /// </summary>
    private byte enumEstadoCalibracao;
    private bool testCompleted;
    private bool testeInicializado;
    private float velocidadeSimulada;
    private float doseTeorica;
    private float doseReal;
    private float erroDaDose;
    private float tempoTeste;
    private float litrosAnterior;
    private float quantidadeDeBicos;
    private float litrosTeorico;
    private float litrosMedio;
    private float pulsosAtuais;
    private float litrosColetados;
    private float mlColetado;
    private float mediaLitrosColetados;
    private float larguraAplicacao;
    private float newPulsos;
    private float qtLitrosTeorica;

    /// <summary>
    /// Replaced by the run input. Its Valor 1 selects H-bridge outputs and the last flow
    /// controller; Valor 2 selects transistor outputs and the first one.
    /// </summary>
    private IdentidadeTipoControlador identidadeTipoControlador = new IdentidadeTipoControlador();
    /// <summary>
    /// The only flow controller this screen commands. Its status notifications are the only ones
    /// the handler processes.
    /// </summary>
    private IdentidadeComponente controladorFluxoPrincipal = new IdentidadeComponente();
    /// <summary>
    /// One entry per section, taken from ComponenteTeorico0. Null entries are skipped when commands
    /// are sent.
    /// </summary>
    private List<IdentidadeComponente> idValvulas = new List<IdentidadeComponente>();
    private IdentidadeComponente idValvulaGeral = new IdentidadeComponente();
    private float? litrosAtuais = 0f;

    public ModeloApresentacaoTesteDeCalibracao(
        Bus bus,
        MessageDialog messageDialog,
        NavigationController navigationController,
        SynchronizationContext synchronizationContext)
        : base(bus, messageDialog, navigationController)
    {
        this.synchronizationContext = synchronizationContext;
        // Seven of the commands are created here. ShowPopupIniciarColeta, ShowPopupNaoSalvou and
        // ShowPopupValorDiferente stay null until assigned through their setters.
        ComandoIniciarTest = new SynchronizedCommand(FuncaoComandoIniciarTest);
        ComandoPararTest = new SynchronizedCommand(FuncaoComandoPararTest);
        ComandoVoltar = new SynchronizedCommand(TaskVoltar);
        ComandoIniciarColetaTest = new SynchronizedCommand(FuncaoComandoIniciarColetaTest);
        ComandoSalvarNewPulsos = new SynchronizedCommand(FuncaoComandoSalvarNewPulsos);
        ShowPopupZeroNegativo = new SynchronizedCommand(FuncaoShowPopupZeroNegativo);
        ComandoAddColeta = new SynchronizedCommand(FuncaoComandoAddColeta);
        // The Elapsed handler is attached later, in OnRunStarting, not here.
        timerTesteIniciar = new System.Timers.Timer(5000) { AutoReset = false };
    }

    /// <summary>
    /// Each setter below returns early on an equal value, so PropertyChanged is raised only on a
    /// real change.
    /// </summary>
    public ICommand? ShowPopupIniciarColeta 
    { 
        get => showPopupIniciarColeta; 
        set 
        {
            if (Equals(showPopupIniciarColeta, value))
                return;

            showPopupIniciarColeta = value;
            OnPropertyChanged();
        }
    }

    public ICommand? ShowPopupNaoSalvou
    {
        get => showPopupNaoSalvou;
        set
        {
            if (Equals(showPopupNaoSalvou, value))
                return;

            showPopupNaoSalvou = value;
            OnPropertyChanged();
        }
    }

    public ICommand? ShowPopupValorDiferente
    {
        get => showPopupValorDiferente;
        set 
        {
            if (Equals(showPopupValorDiferente, value))
                return;

            showPopupValorDiferente = value;
            OnPropertyChanged(); 
        }
    }   

    public ICommand? ShowPopupZeroNegativo
    {
        get => showPopupZeroNegativo;
        set 
        {
            if (Equals(showPopupZeroNegativo, value))
                return;

            showPopupZeroNegativo = value;
            OnPropertyChanged(); 
        }
    }

    public ICommand? ComandoSalvarNewPulsos
    {
        get => comandoSalvarNewPulsos;
        set 
        {
            if (Equals(comandoSalvarNewPulsos, value))
                return;

            comandoSalvarNewPulsos = value;
            OnPropertyChanged(); 
        }
    }

    public ICommand? ComandoIniciarTest
    {
        get => comandoIniciarTest;
        set 
        {
            if (Equals(comandoIniciarTest, value))
                return;

            comandoIniciarTest = value;
            OnPropertyChanged(); 
        }
    }

    public ICommand? ComandoIniciarColetaTest
    {
        get => comandoIniciarColetaTest;
        set 
        {
            if (Equals(comandoIniciarColetaTest, value))
                return;

            comandoIniciarColetaTest = value;
            OnPropertyChanged(); 
        }
    }

    public ICommand? ComandoPararTest
    {
        get => comandoPararTest;
        set 
        {
            if (Equals(comandoPararTest, value))
                return;

            comandoPararTest = value;
            OnPropertyChanged(); 
        }
    }

    public ICommand? ComandoAddColeta 
    {
        get => comandoAddColeta;
        set 
        { 
            if (Equals(comandoAddColeta, value))
                return;
            
            comandoAddColeta = value;
            OnPropertyChanged();
        }
    }

    public byte EnumEstadoCalibracao
    {
        get => enumEstadoCalibracao;
        set
        {
            if (enumEstadoCalibracao == value)
                return;

            enumEstadoCalibracao = value;
            OnPropertyChanged();
        }   
    }

    public bool TestCompleted
    {
        get => testCompleted;
        set
        {
            if (testCompleted == value)
                return;

            testCompleted = value;
            OnPropertyChanged();
        }   
    }

    public bool TesteInicializado 
    { 
        get => testeInicializado; 
        set 
        {
            if (testeInicializado == value)
                return;

            testeInicializado = value;
            OnPropertyChanged();
        }
    }

    public float VelocidadeSimulada 
    { 
        get => velocidadeSimulada; 
        set 
        {
            if (velocidadeSimulada == value)
                return;

            velocidadeSimulada = value;
            OnPropertyChanged();
        }
    }

    public float DoseTeorica 
    {
        get => doseTeorica; 
        set 
        {
            if (doseTeorica == value)
                return;

            doseTeorica = value;
            OnPropertyChanged();
        }
    }

    public float DoseReal 
    { 
        get => doseReal; 
        set 
        {
            if (doseReal == value) return;
            doseReal = value;
            // TesteCommand is raised as well, so a view bound to it reads a fresh command after
            // every change of the real dose.
            OnPropertyChanged(nameof(TesteCommand));
            OnPropertyChanged();
        }    
    }
       
    /// <summary>
    /// Every read creates a new command, and that command decrements DoseReal by one.
    /// </summary>
    public ICommand TesteCommand => new SynchronizedCommand(() => DoseReal--);

    /// <summary>
    /// Litres of each collection, appended by the add-collection command. No method here removes
    /// items, so the mean covers every collection added while this instance lives.
    /// </summary>
    public ObservableCollection<float> ColetasLitros { get; } = new();

    /// <summary>
    /// Written only by the status handler, as a percentage of the theoretical dose.
    /// </summary>
    public float ErroDaDose 
    { 
        get => erroDaDose; 
        private set 
        {
            if (erroDaDose == value)
                return;

            erroDaDose = value;
            OnPropertyChanged();
        }
    }

    public float TempoTeste 
    { 
        get => tempoTeste; 
        set 
        {
            if (tempoTeste == value)
                return;

            tempoTeste = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// A nullable float. Comparisons with it in this class are lifted, so null compares as false.
    /// </summary>
    public float? LitrosAtuais 
    { 
        get => litrosAtuais; 
        set
        {
            if (litrosAtuais == value)
                return;

            litrosAtuais = value;
            OnPropertyChanged();
        }
    }

    public float LitrosAnterior 
    { 
        get => litrosAnterior; 
        set 
        {
            if (litrosAnterior == value)
                return;

            litrosAnterior = value;
            OnPropertyChanged();
        }
    }
    
    public float QuantidadeDeBicos 
    { 
        get => quantidadeDeBicos; 
        set 
        {
            if (quantidadeDeBicos == value)
                return;

            quantidadeDeBicos = value;
            OnPropertyChanged();
        }
    }

    public float LitrosTeorico 
    { 
        get => litrosTeorico; 
        set 
        {
            if (litrosTeorico == value)
                return;

            litrosTeorico = value;
            OnPropertyChanged();
        }
    }

    public float LitrosMedio 
    { 
        get => litrosMedio; 
        set 
        {
            if (litrosMedio == value)
                return;

            litrosMedio = value;
            OnPropertyChanged();
        }
    }

    public float PulsosAtuais 
    { 
        get => pulsosAtuais; 
        set 
        {
            if (pulsosAtuais == value)
                return;

            pulsosAtuais = value;
            OnPropertyChanged();
        }
    }    

    public float LitrosColetados 
    { 
        get => litrosColetados; 
        set 
        {
            if (litrosColetados == value)
                return;

            litrosColetados = value;
            OnPropertyChanged();
        }
    } 

    public float MlColetado 
    { 
        get => mlColetado; 
        set 
        { 
            if (mlColetado == value)
            return;

            mlColetado = value;
            // LitrosColetados is updated before MlColetado's own change notification is raised.
            OnMlColetadoChanged();
            OnPropertyChanged();
        }
    }

    public float MediaLitrosColetados 
    { 
        get => mediaLitrosColetados; 
        set 
        {
            if (mediaLitrosColetados == value)
                return;

            mediaLitrosColetados = value;
            OnPropertyChanged();
        }
    }  

    public float LarguraAplicacao 
    { 
        get => larguraAplicacao; 
        private set 
        {
            if (larguraAplicacao == value)
                return;

            larguraAplicacao = value;
            OnPropertyChanged();
        }
    }
 
    public float NewPulsos 
    { 
        get => newPulsos; 
        private set 
        {
            if (newPulsos == value)
                return;

            newPulsos = value;
            OnPropertyChanged();
        }
    } 

    public float QtLitrosTeorica 
    { 
        get => qtLitrosTeorica; 
        private set 
        {
            if (qtLitrosTeorica == value)
                return;

            qtLitrosTeorica = value;
            OnPropertyChanged();
        }
    }       

    /// <summary>
    /// Converts the entered millilitres to litres. For example, 750 mL gives 0.75 L.
    /// </summary>
    protected void OnMlColetadoChanged() => LitrosColetados = MlColetado / 1000; 

    protected async override Task OnRunStarting(IdentidadeTipoControlador input)
    {    
        await base.OnRunStarting(input);
        identidadeTipoControlador = input;
        // Attached on every run start and detached in OnRunFinishing, so repeated runs do not
        // stack handlers.
        timerTesteIniciar.Elapsed += OnTimedEvent;
        // Without a device, no status handler is registered and no flow controller is chosen, so
        // the test commands later do nothing.
        if (DispositivoControlando == null) 
        {
            return;
        }
        
        // The registration is kept in disposable, which Dispose releases.
        disposable = new DisposableContainer { Bus.RegisterEventHandler<StatusControladorFluxoIncrementalAlterado>(FuncaoEventoStatusControladorFluxoAlterado) };
        // Width is the sum of all section widths. For example, 24 sections of 0.5 give 12.
        LarguraAplicacao = (float)DispositivoControlando.Secoes.Sum(x => x.Largura.Value);
        // The valves are the ones the setup registers, the general one and one per section; one
        // that is not registered stays null and is skipped.
        idValvulaGeral = DispositivoControlando.ComponenteTeorico2.IdentidadeComponente;
        idValvulas = DispositivoControlando.Secoes.Select(x => x.ComponenteTeorico0.IdentidadeComponente).ToList();
        var consultaControladoresFluxo = await Bus.Send(new ObterTodosControladoresFluxoIncremental(DispositivoControlando.Identidade.IdentidadeDispositivo,null),CancellationToken.None);
        // The controller is chosen only when the query returns a value with no warning. Otherwise
        // PulsosAtuais keeps its previous value.
        if(consultaControladoresFluxo.TryGetValue(out var controladoresFluxo, out var avisosControladorFluxo) && avisosControladorFluxo == AvisosControladorFluxoIncremental.Nenhum)
        {
            // Sorting by identity value makes "first" and "last" refer to the lowest and highest
            // identity.
            controladoresFluxo = controladoresFluxo.OrderBy(x => x.Identidade.Valor).ToArray();

            //Pegar componente Fluxo para PordL Padrão e Escala Padrão
            if(identidadeTipoControlador.Valor == 2)
            {
                // Type 2 takes the lowest controller and type 1 the highest. Any other type leaves
                // the default identity in place and PulsosAtuais unchanged.
                this.controladorFluxoPrincipal = controladoresFluxo[0].Identidade;
                PulsosAtuais = controladoresFluxo[0].Configuracao.FlowmeterK;

            }
            else if(identidadeTipoControlador.Valor == 1)
            {
                this.controladorFluxoPrincipal = controladoresFluxo.Last().Identidade;
                PulsosAtuais = controladoresFluxo.Last().Configuracao.FlowmeterK;    
            }
        }


    }

    protected override Task OnRunFinishing()
    {     
        base.OnRunFinishing();
        // The timer is stopped and unhooked when the run finishes, and hooked again when the
        // screen runs again; Dispose disposes it.
        timerTesteIniciar.Stop();
        timerTesteIniciar.Elapsed -= OnTimedEvent; 
        return Task.CompletedTask;
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        // Releases the status-handler registration, so no notification reaches a disposed
        // instance.
        disposable?.Dispose();
        timerTesteIniciar.Dispose();
    }

    protected override async Task FuncaoSalvar()
    {
        // A running test is stopped first, which also shuts the flow and the valves.
        await FuncaoComandoPararTest().WithSync();
        // Send blocks until the reset has run on the UI context. It repeats the stop's reset, so
        // the state is finished even when no test was running and the stop returned early.
        synchronizationContext.Send(async _ =>
        {
            EnumEstadoCalibracao = (byte)EstadoCalibracao.Finalizado;
            contador = 0;
            somaAcumulada = 0;
            LitrosAnterior = LitrosAtuais ?? 0;
            TesteInicializado = false;
            TestCompleted = true;  
        }, null); 
    }

    private async Task FuncaoShowPopupZeroNegativo()
    {
        // The message shows the rejected NewPulsos value as it stands.
        await MessageDialog.ShowAsync($"O Valor de Pulsos Por Litros deu Negativo/Zero: {NewPulsos}", "Erro", EventLevel.Error).WithSync();
    }

    private void OnTimedEvent(object? sender, ElapsedEventArgs e)
    {
        // The timer ticks on a pool thread, so the state change and the popup are posted to the UI
        // context.
        synchronizationContext.Post(_ =>
        {
            // From here on, every main-controller notification adds its filtered flow to the
            // running sum.
            iniciarColeta = true;
            ShowPopupIniciarColeta?.Execute(null);
            timerTesteIniciar.Stop();
        }, null);
    }

    /// <summary>
    /// Re-reads the full controller configuration first, so that only FlowmeterK changes when the
    /// configuration is sent back whole. A new K that is zero, negative or not a finite number
    /// (no collection yet, or no collected volume) is not saved and shows the error popup.
    /// </summary>
    private async Task FuncaoComandoSalvarNewPulsos()
    {     
        if(DispositivoControlando == null) 
        {
            return;
        }

        if (NewPulsos <= 0 || !float.IsFinite(NewPulsos))
        {
            ShowPopupZeroNegativo?.Execute(null);
            return;
        }

        var consulta = await Bus.Send(
            new ObterControladorFluxoIncremental(
                DispositivoControlando.Identidade.IdentidadeDispositivo, 
                controladorFluxoPrincipal, 
                false, 
                false), 
            cancellationToken: default).WithSync();
        if(consulta.TryGetValue(out var controladorFluxo, out var avisosControladorFluxo) && avisosControladorFluxo == AvisosControladorFluxoIncremental.Nenhum)
        {
            controladorFluxo.Configuracao.FlowmeterK = NewPulsos;
            var configurarControladorFluxo = await Bus.Send(
                new ConfigurarControladorFluxoIncremental(
                    DispositivoControlando.Identidade.IdentidadeDispositivo,
                    controladorFluxoPrincipal,
                    controladorFluxo.Configuracao),
                cancellationToken: default).WithSync();

            // Only a successful configuration updates the shown K and clears TestCompleted.
            // Clearing it lets the back command leave without the unsaved popup. A failure changes
            // nothing and shows no message.
            if(configurarControladorFluxo == AvisosControladorFluxoIncremental.Nenhum)
            {
                PulsosAtuais = NewPulsos;
                TestCompleted = false;               
            }
        }
    }

    private void FuncaoComandoIniciarColetaTest()
    {
            // Only raises the event. Sample collection itself is started by the timer.
            EventoTesteInicializado?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Posted, so the command returns before the calculation runs on the UI context.
    /// </summary>
    private void FuncaoComandoAddColeta() => synchronizationContext.Post(FuncaoComandoAddColeta_Callback , null);

    private void FuncaoComandoAddColeta_Callback(object? x)
    {
        EnumEstadoCalibracao = (byte)EstadoCalibracao.Coletando;
        ColetasLitros.Add(LitrosColetados);
        MediaLitrosColetados = ColetasLitros.Average();
        // The expected volume per nozzle over the test. For example, a mean flow of 3.6,
        // TempoTeste 1 and 24 nozzles give 0.15.
        QtLitrosTeorica = LitrosMedio * TempoTeste / QuantidadeDeBicos;
        // K is scaled by expected over measured. For example, K 600, expected 0.15 and a mean
        // collected of 0.16 give 600 × 0.15 / 0.16 = 562.5. A zero mean produces an infinity,
        // which passes the check below and is rejected on save by the finiteness test.
        NewPulsos = PulsosAtuais * QtLitrosTeorica / MediaLitrosColetados;
        // Only zero or negative values trigger the popup here. NaN and infinity are left for the
        // save command to reject.
        if (NewPulsos <= 0)
        {
            ShowPopupZeroNegativo?.Execute(null);
        }
    }


    private async Task TaskVoltar()
    {
        // A stopped test that has not been saved leaves TestCompleted true. The first back press
        // shows the popup and clears the flag, and the next one stops and leaves.
        if(TestCompleted)
        {
           ShowPopupNaoSalvou.Execute(null);
           TestCompleted = false;
        }
        else 
        {
            // Stopping first shuts the flow and the valves before the page is popped.
            await FuncaoComandoPararTest().WithSync();
            await NavigationController.PopAsync(this).WithSync();
        }
    }

    private async Task ObterComponentesParaLigarFluxo()
    {
        var obter = await Bus.Send(new ObterTodosControladoresFluxoIncremental(DispositivoControlando.Identidade.IdentidadeDispositivo, null)).WithSync();
        // Uses the same selection rule as OnRunStarting, but the warning is discarded, so the
        // array is used whatever warning comes with it.
        if (obter.TryGetValue(out ControladorFluxoIncremental[]? controladorFluxo, out _))
        {
            controladorFluxo = controladorFluxo.OrderBy(x => x.Identidade.Valor).ToArray();
            if (identidadeTipoControlador.Valor == 2)
            {
                controladorFluxoPrincipal = controladorFluxo[0].Identidade;
                PulsosAtuais = controladorFluxo[0].Configuracao.FlowmeterK;
            }
            else if (identidadeTipoControlador.Valor == 1)
            {
                controladorFluxoPrincipal = controladorFluxo.Last().Identidade;
                PulsosAtuais = controladorFluxo.Last().Configuracao.FlowmeterK;
            }
        }
    }

    private async Task ObterComponentFluxo()
    {
        var obter = await Bus.Send(new ObterControladorFluxoIncremental(DispositivoControlando.Identidade.IdentidadeDispositivo, controladorFluxoPrincipal, false, false)).WithSync();
        if (obter.TryGetValue(out ControladorFluxoIncremental controladorFluxo, out _))
        {
            // Refreshes the shown K from the main controller's current configuration.
            PulsosAtuais = controladorFluxo.Configuracao.FlowmeterK;
        }
    }

    private Task FuncaoEventoStatusControladorFluxoAlterado(
        StatusControladorFluxoIncrementalAlterado notification,
        CancellationToken cancellationToken)
    {
        // Notifications are ignored until a device is present.
        if (DispositivoControlando == null) return Task.CompletedTask;

        if (controladorFluxoPrincipal == notification.IdentidadeComponente ) 
        {   
            if(TesteInicializado) 
            {
                if(!iniciarColeta)
                {
                    // Uses the filtered flow. For example, with a theoretical flow of 3.6, a
                    // reading of 3.95 differs by 0.35 and restarts the timer, while 3.8 differs by
                    // 0.2 and lets the timer run on.
                    diferenca = notification.StatusControladorFluxoIncremental.LitrosPorMinutoFiltrado - LitrosTeorico;

                    if(!(diferenca > -0.3f && diferenca < 0.3f))
                    {
                        // Stopping before starting resets the countdown to the full 5000 ms.
                        timerTesteIniciar.Stop();
                        timerTesteIniciar.Start();
                    }
                }
            }

            // Bound properties are updated on the UI context because status notifications arrive
            // off the UI thread. Samples accumulate there too, where contador and somaAcumulada
            // are reset when the test stops or is saved.
            synchronizationContext.Post(_ =>
            {
                if (iniciarColeta)
                {
                    EnumEstadoCalibracao = (byte)EstadoCalibracao.Coletando;
                    somaAcumulada += notification.StatusControladorFluxoIncremental.LitrosPorMinutoFiltrado;
                    contador++;
                }

                if(TesteInicializado) 
                {
                    // This is the mean filtered flow over every sample taken since collection
                    // began, and 0 before the first one. For example, samples of 19.8, 20.1 and
                    // 20.4 give 60.3 / 3 = 20.1 L/min.
                    LitrosMedio = contador > 0 ? somaAcumulada / contador : 0; 
                }

                // Set after the mean, so it always shows the latest filtered reading whether or
                // not a test is running.
                LitrosAtuais = notification.StatusControladorFluxoIncremental.LitrosPorMinutoFiltrado;
                
                // Readings below 0.009999 count as no flow, giving a real dose of 0 instead of
                // dividing a near-zero flow.
                if(LitrosAtuais < 0.009999f) 
                {
                    DoseReal = 0;
                }
                else 
                {
                    // Uses the unfiltered flow. For example, 2 L/min at a simulated speed of 10
                    // over a width of 12 gives 60 × 2 × 10 / (10 × 12) = 10.
                    DoseReal = 60f * notification.StatusControladorFluxoIncremental.LitrosPorMinuto * 10 / (VelocidadeSimulada * LarguraAplicacao);
                }
                // Positive when the real dose is below the theoretical one. For example, 100 and
                // 90 give 10. With DoseTeorica 0, the float division yields an infinity or NaN
                // instead of throwing.
                ErroDaDose =((DoseTeorica - DoseReal)/DoseTeorica)*100;
            }, null);
        }

        return Task.CompletedTask;
    }


    private async Task FuncaoComandoIniciarTest()
    {
        // Ignored while a test runs or when no device is loaded.
        if(TesteInicializado == false && DispositivoControlando != null)
        {
            // Enabling starts the 5 s countdown at once, before any notification arrives.
            timerTesteIniciar.Enabled = true;
            TestCompleted = false;
            EnumEstadoCalibracao = (byte)EstadoCalibracao.Estabilizando;
            // Set before the output commands, so status notifications received from here on
            // already go through the band check.
            TesteInicializado = true;
 
            //Envia Magneto e Valvula geral close
            if(identidadeTipoControlador.Valor == 1)
            {
                // For type 1, each magnet output and the general valve get the H-bridge "false"
                // command. Unregistered components are skipped.
                if (DispositivoControlando.ComponenteMagneto1.IdentidadeComponente != null) 
                {
                    await EnviaComandoSaidaPonteH(
                        DispositivoControlando.Identidade.IdentidadeDispositivo,
                        DispositivoControlando.ComponenteMagneto1.IdentidadeComponente,
                        false,
                        CancellationToken.None);
                }

                if (DispositivoControlando.ComponenteMagneto2.IdentidadeComponente != null) 
                {
                    await EnviaComandoSaidaPonteH(
                        DispositivoControlando.Identidade.IdentidadeDispositivo,
                        DispositivoControlando.ComponenteMagneto2.IdentidadeComponente,
                        false,
                        CancellationToken.None); 
                }

                if (idValvulaGeral != null)  
                {
                    await EnviaComandoSaidaPonteH(
                        DispositivoControlando.Identidade.IdentidadeDispositivo, 
                        idValvulaGeral,
                        false,
                        CancellationToken.None);
                }
            }
            else if(identidadeTipoControlador.Valor == 2)
            {  
                // For type 2, the same outputs get a transistor command of 0.
                var comandoTransistor = new ComandoSaidaTransistor(0);

                if (DispositivoControlando.ComponenteMagneto1.IdentidadeComponente != null) 
                {
                    await Bus.Send(
                        new AlterarComandoSaidaTransistor(
                            DispositivoControlando.Identidade.IdentidadeDispositivo, 
                            DispositivoControlando.ComponenteMagneto1.IdentidadeComponente, 
                            comandoTransistor)).WithSync();
                }

                if (DispositivoControlando.ComponenteMagneto2.IdentidadeComponente != null) 
                {
                    await Bus.Send(
                        new AlterarComandoSaidaTransistor(
                            DispositivoControlando.Identidade.IdentidadeDispositivo, 
                            DispositivoControlando.ComponenteMagneto2.IdentidadeComponente, 
                            comandoTransistor)).WithSync(); 
                }

                if (idValvulaGeral != null) 
                {
                    await Bus.Send(
                        new AlterarComandoSaidaTransistor(
                            DispositivoControlando.Identidade.IdentidadeDispositivo, 
                            idValvulaGeral, 
                            new ComandoSaidaTransistor(0))).WithSync();
                }
            }

            // The flow is dose (L/ha) × speed (m/s) × 60 / 10000 × width (m), rounded to two
            // decimals as the work simulation does.
            velocidadeMs = (VelocidadeSimulada * 1000) / 3600;
            LitrosTeorico = (float)Math.Round(DoseTeorica * velocidadeMs * 60 / 10000 * LarguraAplicacao, 2);
            // The rounded theoretical flow becomes the main controller's command, and the band
            // check compares against the same value.
            await Bus.Send(new AlterarComandoControladorFluxoIncremental(DispositivoControlando.Identidade.IdentidadeDispositivo, controladorFluxoPrincipal, new ComandoControladorFluxoIncremental(LitrosTeorico)), CancellationToken.None).WithSync();
        }
    }

    private async Task FuncaoComandoPararTest()
    {   
        // Does nothing unless a test is running and a device is loaded.
        if(TesteInicializado && DispositivoControlando != null) 
        {
            timerTesteIniciar.Stop();

            // Send finishes the reset before the flow command goes out. TesteInicializado, now
            // false, is what MudarStatusSecao then reads to switch the valves off.
            synchronizationContext.Send(_ =>
            {
                EnumEstadoCalibracao = (byte)EstadoCalibracao.Finalizado;
                contador = 0;
                somaAcumulada = 0;
                LitrosAnterior = LitrosAtuais ?? 0;
                TesteInicializado = false;
                TestCompleted = true;
            }, null);

            // The parameterless command replaces the LitrosTeorico one the start sent.
            var configurarControladorFluxo = await Bus.Send(new AlterarComandoControladorFluxoIncremental(DispositivoControlando.Identidade.IdentidadeDispositivo, controladorFluxoPrincipal, new ComandoControladorFluxoIncremental()), CancellationToken.None).NoSync();

            // The bus call returned without the context, so the code returns to the UI context
            // before the dialog and the valve commands.
            await ContextSwitcher.SwitchTo(synchronizationContext);

            if(configurarControladorFluxo != AvisosControladorFluxoIncremental.Nenhum)
            { 
                // On failure the valves are not commanded and iniciarColeta keeps its value.
                await MessageDialog.ShowAsync("Erro Finalizando Test Controlador Fluxo", "Erro", EventLevel.Error).NoSync();
                return;
            }

            // Sections receive the off command. The general valve receives off too, unless the
            // inversion parameter turns it to on.
            await MudarStatusSecao(cancellationToken: default).WithSync();

            iniciarColeta = false;
        }
    }

    private async Task ObterComponentesDispositivoControlando()
    {
        if (DispositivoControlando == null)
        {
            return;
        }

        var consultaControladoresFluxo = await Bus.Send(new ObterTodosControladoresFluxoIncremental(DispositivoControlando.Identidade.IdentidadeDispositivo, null), CancellationToken.None).WithSync();
        if (!consultaControladoresFluxo.TryGetValue(out var controladoresFluxo, out var avisosControladorFluxo) || avisosControladorFluxo != AvisosControladorFluxoIncremental.Nenhum)
        {
            return;
        }

        // Writes the lowest controller's identity into ComponenteTeorico1 of the device object.
        controladoresFluxo = controladoresFluxo.OrderBy(x => x.Identidade.Valor).ToArray();
        DispositivoControlando.ComponenteTeorico1.IdentidadeComponente = controladoresFluxo[0].Identidade;
    }

    private async ValueTask MudarStatusSecao(CancellationToken cancellationToken = default)
    {
        if(DispositivoControlando == null) 
        {
            return;
        }

        // Types other than 1 and 2 send no valve command.
        switch (identidadeTipoControlador.Valor)
        {
            case 1:
                if (idValvulaGeral != null) 
                {    
                    // A missing parameter counts as not inverted. For example, with a test running
                    // and inversion set, the general valve receives false.
                    var invert = DispositivoControlando.Parametros.InverterValvula ?? false;
                    var valvGeral = TesteInicializado; 
                    if(invert)
                    {
                        valvGeral = !valvGeral;
                    }
                    await EnviaComandoSaidaPonteH(DispositivoControlando.Identidade.IdentidadeDispositivo, idValvulaGeral, valvGeral, cancellationToken).WithSync();
                }
                // Section valves receive TesteInicializado as it is; the inversion applies only to
                // the general valve.
                foreach (var identidadeComponente in idValvulas)
                {
                    if (identidadeComponente != null) 
                    {
                        await EnviaComandoSaidaPonteH(DispositivoControlando.Identidade.IdentidadeDispositivo, identidadeComponente, TesteInicializado, cancellationToken).WithSync();
                    }
                }
                break;
            case 2:
                // 100 while the test runs and 0 otherwise. This one command is shared by every
                // section.
                var comandoTransistor = new ComandoSaidaTransistor(TesteInicializado ? 100 : 0);
                if (idValvulaGeral != null) 
                {  
                    var invert = DispositivoControlando.Parametros.InverterValvula ?? false;
                    var valvGeral = TesteInicializado; 
                    if(invert)
                    {
                        valvGeral = !valvGeral;
                    }
                    await Bus.Send(new AlterarComandoSaidaTransistor(DispositivoControlando.Identidade.IdentidadeDispositivo, idValvulaGeral, new ComandoSaidaTransistor(valvGeral ? 100 : 0)), cancellationToken).WithSync();
                }
                foreach (var identidadeComponente in idValvulas)
                {                  
                    if (identidadeComponente != null) 
                    { 
                        await Bus.Send(new AlterarComandoSaidaTransistor(DispositivoControlando.Identidade.IdentidadeDispositivo, identidadeComponente, comandoTransistor), cancellationToken).WithSync();
                    }
                }
                break; 
        }
    }

    private async Task EnviaComandoSaidaPonteH(IdentidadeDispositivo identidade, IdentidadeComponente identidadeComponente, bool status, CancellationToken cancellationToken)
    {
        if(DispositivoControlando == null) 
        {
            return;
        }

        // Both commands use 100, and their two flags swap places: true sends (100, true, false)
        // and false sends (100, false, true).
        var comandoSaidaPonteH = status ? new ComandoSaidaPonteH(100, true, false) : new ComandoSaidaPonteH(100, false, true);
        await Bus.Send(new AlterarComandoSaidaPonteH(identidade, identidadeComponente, comandoSaidaPonteH), cancellationToken).WithSync();
    }
}
#pragma warning restore CS1591
