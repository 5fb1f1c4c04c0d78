/*
 * Serves as the base for a controller type's application model. A subclass fixes the controller
 * type and the message types, and its abstract operations call the generic helpers here.
 * Inicializar must succeed first: it reads the device session, initialises the controller, stores
 * it, rebuilds the section list and subscribes to five bus events. Every later request goes
 * through Enviar, which sends nothing while Controlador is null. The event handlers act only on
 * events for this controller or device, update the stored configuration in place and then call the
 * matching virtual hook. A successful Finalizar sets Controlador back to null, so the commands
 * send nothing after it.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Controladores.Mensagens.Controladores;
using Solribex.Maquina.Mensagens;
using Solribex.Maquina.Mensagens.ModuloControlador.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosAplicando;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosAplicando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDeTrabalho.Eventos;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados;
using Solribex.Presentation.View;

namespace Solribex.Maquina.Controladores.ModeloAplicacao;

/// <summary>
/// Application model of one controller type of the device. It initialises the controller through
/// the controller service, keeps the controller the service reports, follows its events and offers
/// one command per operation; each operation is one request whose warning is shown when it is not
/// a success.
/// </summary>
public abstract class ModeloAplicacaoControlador : INotifyPropertyChanged, IDisposable
{
    /// <summary>
    /// Holds the registrations returned by Bus.RegisterEventHandler in Inicializar. It is null
    /// before the first successful initialisation, is disposed before it is replaced and is
    /// disposed in Dispose and Finalizar.
    /// </summary>
    private DisposableContainer inscricoes;

    /// <summary>
    /// Each command wraps the matching abstract operation. Only ComandoAlterarStatusSecao passes
    /// the command parameter on. ComandoAlterarComando calls the parameterless abstract
    /// AlterarComando, not the generic helper that takes a command.
    /// </summary>
    protected ModeloAplicacaoControlador(Bus bus, MessageDialog messageDialog, SynchronizationContext synchronizationContext)
    {
        Bus = bus;
        MessageDialog = messageDialog;
        SynchronizationContext = synchronizationContext;
        ComandoInicializar = new SynchronizedCommand(Inicializar);
        ComandoFinalizar = new SynchronizedCommand(Finalizar);
        ComandoAlterarStatus = new SynchronizedCommand(AlterarStatus);
        ComandoAlterarStatusSecao = new SynchronizedCommand(arg => AlterarStatusSecao(arg));
        ComandoAlterarCorteSecao = new SynchronizedCommand(AlterarCorteSecao);
        ComandoAlterarComando = new SynchronizedCommand(() => AlterarComando());
        ComandoAlterarParametros = new SynchronizedCommand(AlterarParametros);
        ComandoAlterarContorno = new SynchronizedCommand(AlterarContorno);
        ComandoAlterarLinha = new SynchronizedCommand(AlterarLinha);
        ComandoAlterarReta = new SynchronizedCommand(AlterarReta);
        ComandoPausarLinha = new SynchronizedCommand(PausarLinha);
        ComandoCancelarLinha = new SynchronizedCommand(CancelarLinha);
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// The controller as the service last reported it; null until it is initialised.
    /// </summary>
    public Controlador Controlador
    {
        get => field;
        private set
        {
            // The comparison uses Controlador's Equals, so assigning an instance that equals the
            // current one raises no PropertyChanged.
            if (Equals(field, value)) return;
            field = value;
            HandlePropertyChanged(nameof(Controlador));
        }
    }

    /// <summary>
    /// The controller's sections, refreshed whenever the controller is.
    /// </summary>
    public ObservableCollection<ConfiguracaoSecao> StatusDasSessoes { get; } = [];

    /// <summary>
    /// Supplied by the subclass. It goes into every request and is compared against incoming events
    /// to pick this controller's events.
    /// </summary>
    public abstract IdentidadeTipoControlador IdentidadeTipoControlador { get; }

    public ICommand ComandoInicializar { get; }
    public ICommand ComandoFinalizar { get; }
    public ICommand ComandoAlterarStatus { get; }

    /// <summary>
    /// Its parameter is the <see cref="ConfiguracaoSecao"/> carrying the wanted status.
    /// </summary>
    public ICommand ComandoAlterarStatusSecao { get; }
    public ICommand ComandoAlterarCorteSecao { get; }
    public ICommand ComandoAlterarComando { get; }
    public ICommand ComandoAlterarParametros { get; }
    public ICommand ComandoAlterarContorno { get; }
    public ICommand ComandoAlterarLinha { get; }
    public ICommand ComandoAlterarReta { get; }
    public ICommand ComandoPausarLinha { get; }
    public ICommand ComandoCancelarLinha { get; }

    protected Bus Bus { get; }
    protected MessageDialog MessageDialog { get; }
    protected SynchronizationContext SynchronizationContext { get; }
    /// <summary>
    /// Set by Inicializar once the session is read. It keeps that value even if the controller then
    /// fails to initialise.
    /// </summary>
    protected SessaoDoDispositivo SessaoDoDispositivo { get; private set; }

    public void Dispose()
    {
        inscricoes?.Dispose();
        GC.SuppressFinalize(this);
    }

    protected abstract Task Inicializar();
    protected abstract Task Finalizar();
    protected abstract Task AlterarStatus();
    protected abstract Task AlterarStatusSecao(object arg);
    protected abstract Task AlterarCorteSecao();
    protected abstract Task AlterarComando();
    protected abstract Task AlterarParametros();
    protected abstract Task AlterarContorno();
    protected abstract Task AlterarLinha();
    protected abstract Task AlterarReta();
    protected abstract Task PausarLinha();
    protected abstract Task CancelarLinha();

    /// <summary>
    /// Called by AoAtualizarComando with the command carried by a matching event.
    /// </summary>
    protected abstract void ComandoControladorAlterado<TComando>(TComando comando);

    /// <summary>
    /// These hooks run after the base class has already updated its own state, so an override sees
    /// the new values.
    /// </summary>
    protected virtual void ControladorInicializado() { }
    protected virtual void ControladorFinalizado() { }
    protected virtual void ControladorAlterado() { }
    protected virtual void SessaoDeTrabalhoAlterado() { }
    protected virtual void DispositivoAplicandoAlterado(DispositivoAplicando dispositivoAplicando) { }
    protected virtual void DispositivoControlandoAlterado(DispositivoControlando dispositivoControlando) { }

    /// <summary>
    /// Reads the device session, initialises the controller and follows its events. Answers false,
    /// after showing the warning, when either step fails.
    /// </summary>
    protected async Task<bool> Inicializar<TAvisos, TComando, TMetasSensor, TMetasAlarme, TIndicadores, TSensores>()
    {
        // The session is read first because its device identity is needed by the initialisation
        // request and by every later request, through Dispositivo.
        var respostaSessao = await Bus.Send(new ObterSessaoDoDispositivo()).WithSync();
        if (!respostaSessao.TryGetValue(out var sessao, out var avisoSessao))
        {
            await MessageDialog.ShowAsync(avisoSessao.ToString(), "Sessão do dispositivo", EventLevel.Warning).WithSync();
            return false;
        }

        SessaoDoDispositivo = sessao;
        var resposta = await Bus.Send(new InicializarControlador<TAvisos>(sessao.Identidade.IdentidadeDispositivo, IdentidadeTipoControlador)).WithSync();
        if (!resposta.TryGetValue(out var controlador, out var aviso))
        {
            await MessageDialog.ShowAsync(aviso.ToString(), "Inicializar controlador", EventLevel.Warning).WithSync();
            return false;
        }

        AtualizarControlador(controlador);
        // Disposing the previous registrations means a second Inicializar replaces the handlers
        // rather than registering each one twice.
        inscricoes?.Dispose();
        inscricoes = new DisposableContainer
        {
            Bus.RegisterEventHandler<ControladorAtualizado>(AoAtualizarControlador),
            Bus.RegisterEventHandler<ComandoControladorAtualizado<TComando>>(AoAtualizarComando),
            Bus.RegisterEventHandler<SessaoDeTrabalhoAlterada>(AoAlterarSessaoDeTrabalho),
            Bus.RegisterEventHandler<DispositivoAplicandoAtualizado>(AoAtualizarDispositivoAplicando),
            Bus.RegisterEventHandler<DispositivoControlandoAtualizado>(AoAtualizarDispositivoControlando),
        };
        // Runs last, when Controlador, StatusDasSessoes and the registrations are all in place.
        ControladorInicializado();
        return true;
    }

    /// <summary>
    /// Ends the controller, stops following it and forgets it.
    /// </summary>
    protected async Task Finalizar<TAvisos>()
    {
        // Enviar also answers false while Controlador is null, so finalising an uninitialised
        // model does nothing. When the request fails, the registrations and Controlador are both
        // kept.
        if (!await Enviar(new FinalizarControlador<TAvisos>(Dispositivo, IdentidadeTipoControlador), "Finalizar controlador").WithSync())
        {
            return;
        }

        inscricoes?.Dispose();
        // The hook runs while Controlador is still set. Clearing Controlador afterwards makes
        // Enviar refuse every later request.
        ControladorFinalizado();
        Controlador = null;
    }

    protected Task AlterarStatus<TAvisos>()
        => Enviar(new AlterarStatusControlador<TAvisos>(Dispositivo, IdentidadeTipoControlador, Controlador?.StatusControlador.Status != true), "Alterar status");

    protected Task AlterarStatusSecao<TAvisos>(object arg)
        => arg is ConfiguracaoSecao secao
            ? Enviar(new AlterarStatusSecaoControlador<TAvisos>(Dispositivo, IdentidadeTipoControlador, secao), "Alterar status da seção")
            : Task.CompletedTask;

    protected Task AlterarCorteSecao<TAvisos>()
        => Enviar(new AlterarCorteSecaoControlador<TAvisos>(Dispositivo, IdentidadeTipoControlador), "Alterar corte de seção");

    /// <summary>
    /// Sends the parameter collection currently held, which AoAtualizarDispositivoControlando keeps
    /// up to date.
    /// </summary>
    protected Task AlterarParametros<TAvisos>()
        => Enviar(new AlterarParametrosControlador<TAvisos>(Dispositivo, IdentidadeTipoControlador, Controlador?.ConfiguracaoControlador.ColecaoParametros), "Alterar parâmetros");

    protected Task AlterarContorno<TAvisos>()
        => Enviar(new AlterarContornoControlador<TAvisos>(Dispositivo, IdentidadeTipoControlador), "Alterar contorno");

    protected Task AlterarLinha<TAvisos>()
        => Enviar(new AlterarLinhaControlador<TAvisos>(Dispositivo, IdentidadeTipoControlador), "Alterar linha");

    protected Task AlterarReta<TAvisos>()
        => Enviar(new AlterarRetaControlador<TAvisos>(Dispositivo, IdentidadeTipoControlador), "Alterar reta");

    protected Task PausarLinha<TAvisos>()
        => Enviar(new PausarLinhaControlador<TAvisos>(Dispositivo, IdentidadeTipoControlador), "Pausar linha");

    protected Task CancelarLinha<TAvisos>()
        => Enviar(new CancelarLinhaControlador<TAvisos>(Dispositivo, IdentidadeTipoControlador), "Cancelar linha");

    protected Task AlterarComando<TComando>(TComando comando)
        => Enviar(new AlterarComandoControlador<TComando>(Dispositivo, IdentidadeTipoControlador, comando), "Alterar comando");

    /// <summary>
    /// Loads the job the controller saved and takes its work session.
    /// </summary>
    protected async Task ComandandoCarregarTrabalho()
    {
        var resposta = await Bus.Send(new CarregarTrabalhoControlador(Dispositivo, IdentidadeTipoControlador)).WithSync();
        // On success the loaded session is written into the stored configuration in place, so no
        // PropertyChanged is raised for Controlador and SessaoDeTrabalhoAlterado is the only
        // signal.
        if (!resposta.TryGetValue(out var sessaoDeTrabalho, out var aviso))
        {
            await MessageDialog.ShowAsync(aviso.ToString(), "Carregar trabalho", EventLevel.Warning).WithSync();
            return;
        }

        Controlador.ConfiguracaoControlador.SessaoDeTrabalho = sessaoDeTrabalho;
        SessaoDeTrabalhoAlterado();
    }

    /// <summary>
    /// The controlling device of this controller type, or null when it cannot be read.
    /// </summary>
    protected async Task<DispositivoControlando<TParametros>> ObterDispositivoControlando<TParametros>()
    {
        // Unlike the other requests, a failure here shows no dialog: the warning is discarded and
        // null is returned.
        var resposta = await Bus.Send(new ObterDispositivoControlando<TParametros>(
            Dispositivo, new IdentidadeDispositivoControlando(Dispositivo, IdentidadeTipoControlador), null)).WithSync();
        return resposta.TryGetValue(out var dispositivo, out _) ? dispositivo : null;
    }

    protected void HandlePropertyChanged(string propertyName)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    /// <summary>
    /// Expects a lambda such as () =&gt; Controlador. The body is cast to MemberExpression, so any
    /// other expression shape throws InvalidCastException.
    /// </summary>
    protected void NotifyOfPropertyChange<TProperty>(Expression<Func<TProperty>> property)
        => HandlePropertyChanged(((MemberExpression)property.Body).Member.Name);

    /// <summary>
    /// When the argument is omitted, CallerMemberName fills in the name of the calling member.
    /// </summary>
    protected void NotificarModificacaoPropriedade([CallerMemberName] string propertyName = null)
        => HandlePropertyChanged(propertyName);

    /// <summary>
    /// Null until Inicializar has read the session.
    /// </summary>
    private IdentidadeDispositivo Dispositivo => SessaoDoDispositivo?.Identidade.IdentidadeDispositivo;

    /// <summary>
    /// Sends one request to the controller service; answers whether it succeeded and shows the
    /// warning when it did not. Nothing is sent before the controller is initialised.
    /// </summary>
    private async Task<bool> Enviar<TAvisos>(IRequest<TAvisos> requisicao, string titulo)
    {
        // Not being initialised answers false without showing a dialog.
        if (Controlador is null)
        {
            return false;
        }

        var aviso = await Bus.Send(requisicao).WithSync();
        // The default of TAvisos counts as success: null for a reference type, zero for an enum or
        // number. Any other value is treated as a warning.
        if (EqualityComparer<TAvisos>.Default.Equals(aviso, default))
        {
            return true;
        }

        // The dialog shows the warning's ToString under the title supplied by the caller.
        await MessageDialog.ShowAsync(aviso.ToString(), titulo, EventLevel.Warning).WithSync();
        return false;
    }

    private void AtualizarControlador(Controlador controlador)
    {
        Controlador = controlador;
        // Clearing and refilling keeps the same collection instance, so views bound to it follow
        // through its change notifications.
        StatusDasSessoes.Clear();
        foreach (var secao in controlador.StatusControlador.Secoes)
        {
            StatusDasSessoes.Add(secao);
        }
    }

    private Task AoAtualizarControlador(ControladorAtualizado evento, CancellationToken cancellationToken)
    {
        // Events for other controllers, and every event that arrives before initialisation, are
        // ignored.
        if (Controlador is not null && evento.Controlador.Identidade == Controlador.Identidade)
        {
            AtualizarControlador(evento.Controlador);
            ControladorAlterado();
        }

        return Task.CompletedTask;
    }

    private Task AoAtualizarComando<TComando>(ComandoControladorAtualizado<TComando> evento, CancellationToken cancellationToken)
    {
        if (Controlador is not null && evento.Identidade == Controlador.Identidade)
        {
            ComandoControladorAlterado(evento.Comando);
        }

        return Task.CompletedTask;
    }

    private Task AoAlterarSessaoDeTrabalho(SessaoDeTrabalhoAlterada evento, CancellationToken cancellationToken)
    {
        // Matched on the device alone, so any work session change on this device reaches this
        // controller. The configuration is updated in place, without notifying Controlador.
        if (Controlador is not null && evento.Sessao.Identidade.IdentidadeDispositivo == Dispositivo)
        {
            Controlador.ConfiguracaoControlador.SessaoDeTrabalho = evento.Sessao;
            SessaoDeTrabalhoAlterado();
        }

        return Task.CompletedTask;
    }

    private Task AoAtualizarDispositivoAplicando(DispositivoAplicandoAtualizado evento, CancellationToken cancellationToken)
    {
        var dispositivo = evento.DispositivoAplicando;
        // The applying device identity is built from the device and the application type, not the
        // controller type. The three target collections are copied from it into the configuration.
        if (Controlador is not null && dispositivo.Identidade == new IdentidadeDispositivoAplicando(Dispositivo, IdentidadeTipoControlador.IdentidadeTipoAplicacao))
        {
            var configuracao = Controlador.ConfiguracaoControlador;
            configuracao.ColecaoMetaIndicador = dispositivo.ColecaoMetaIndicador;
            configuracao.ColecaoMetaSensor = dispositivo.ColecaoMetaSensor;
            configuracao.ColecaoMetaAlarme = dispositivo.ColecaoMetaAlarme;
            DispositivoAplicandoAlterado(dispositivo);
        }

        return Task.CompletedTask;
    }

    private Task AoAtualizarDispositivoControlando(DispositivoControlandoAtualizado evento, CancellationToken cancellationToken)
    {
        // Matched on device and controller type. The parameter collection is replaced, so the next
        // AlterarParametros sends the new one.
        if (Controlador is not null && evento.DispositivoControlando.Identidade == new IdentidadeDispositivoControlando(Dispositivo, IdentidadeTipoControlador))
        {
            Controlador.ConfiguracaoControlador.ColecaoParametros = evento.ColecaoParametros;
            DispositivoControlandoAlterado(evento.DispositivoControlando);
        }

        return Task.CompletedTask;
    }
}
