/*
 * Holds the bindable state of a Pulverizacao controller: live goals, indicators, sensors and
 * parameters, editable sets of the same kinds, alarm lists, and display flags for the view. The
 * base class drives it through the overridden hooks. ControladorInicializado loads everything from
 * the controller configuration and subscribes to three bus events, ControladorAlterado and
 * SessaoDeTrabalhoAlterado refresh sensors and indicators, and ControladorFinalizado drops the
 * subscriptions. Screen indicators add the current session's values to totals summed once from the
 * other sessions of the same work item. The two commands write the editable sets back through
 * repositories and show the result in a dialog.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using Solribex;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Presentation.View;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloPulverizacao.Alarmes;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloPulverizacao.DispositivosAplicando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloPulverizacao.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloPulverizacao.Indicadores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloPulverizacao.Sensores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloPulverizacao.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarme;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarmeResumido;
using Solribex.Maquina.Controladores.Mensagens.Pulverizacao;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosAplicando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.Indicadores.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposAplicacao.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposAplicacao.Dados.Parametros;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDeTrabalho;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDeTrabalho.Eventos;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Pulverizacao;

[SuppressMessage("ReSharper", "BadPreprocessorIndent")]
[SuppressMessage("ReSharper", "ConvertTypeCheckPatternToNullCheck")]
[SuppressMessage("SmartAnalyzers.SolribexAnalyzer", "SolribexASYNC016:Incorreto uso do \"WithSync(Async)\" em Task")]
public abstract class ModeloAplicacaoControladorPulverizacao : ModeloAplicacaoControlador
{
    // Velocidade abaixo da qual as linhas de chão não atualizam.
    private const float VelocidadeMinima = 1.5f;

    /// <summary>
    /// Holds the three bus subscriptions made in ControladorInicializado. It stays null until the
    /// first initialization, which is why both uses go through ?.Dispose().
    /// </summary>
    private DisposableContainer? disposable;

    /// <summary>
    /// Each concrete subclass supplies its own command object.
    /// </summary>
    public abstract ComandoPulverizacao ComandoPulverizacao { get; }

    /// <summary>
    /// Every goal, indicator, sensor and parameter set is created here, so the hooks can call
    /// SubstituirValores and Clone on them without null checks. The two commands wrap the private
    /// async methods further down.
    /// </summary>
    protected ModeloAplicacaoControladorPulverizacao(
        Bus bus,
        MessageDialog messageDialog,
        SynchronizationContext synchronizationContext
    )
        : base(bus, messageDialog, synchronizationContext)
    {
        ComandoAlteraParametroPulverizacao
            = new SynchronizedCommand(ComandoAlterarParametroPulverizacao);
        ComandoAlteraMetas
            = new SynchronizedCommand(ComandoAlteraMetasPulverizacao);
        MetasIndicador = new MetasIndicadorPulverizacao();
        MetasSensor = new MetasSensorPulverizacao();
        MetasAlarme = new MetasAlarmePulverizacao();
        Indicadores = new IndicadoresPulverizacao();
        Sensores = new SensoresPulverizacao();
        Parametros = new ParametroTipoAplicacaoPulverizacao();
        MetasIndicadorEditavel = new MetasIndicadorPulverizacao();
        MetasSensorEditavel = new MetasSensorPulverizacao();
        MetasAlarmeEditavel = new MetasAlarmePulverizacao();
        ParametrosEditavel = new ParametroTipoAplicacaoPulverizacao();
        // ListaApontamentoAlarmes e ListaApontamentoAlarmesResumido: inicializadas na definição de propriedade.
    }

    /// <summary>
    /// Receives one entry per alarm event that passes the filter in EventoAlarmeAlterado. Entries
    /// are only added, never removed here.
    /// </summary>
    public ObservableCollection<ApontamentoAlarme> ListaApontamentoAlarmes { get; }
        = new ObservableCollection<ApontamentoAlarme>();

    public ObservableCollection<ApontamentoAlarmeResumido> ListaApontamentoAlarmesResumido { get; }
        = new ObservableCollection<ApontamentoAlarmeResumido>();

    /// <summary>
    /// Raised right after the matching list entry is added, on the synchronization context.
    /// </summary>
    public event Action<ApontamentoAlarmeAlterada<SensoresPulverizacao>>? ShowPopupAlarme;

    public event Action<ApontamentoAlarmeResumidoAlterada<SensoresPulverizacao>>? ShowPopupAlarmeResumido;

    /// <summary>
    /// Every property setter below compares first and returns on equality, so reassigning the same
    /// value raises no change notification.
    /// </summary>
    [SuppressMessage("ReSharper", "BadPreprocessorIndent")]
    public MetasIndicadorPulverizacao MetasIndicador
    {
        get => field;
        private set
        {
            if (Equals(field, value)) return;
            field = value;
            this.HandlePropertyChanged(nameof(MetasIndicador));
        }
    }

    [SuppressMessage("ReSharper", "BadPreprocessorIndent")]
    public MetasSensorPulverizacao MetasSensor
    {
        get => field;
        private set
        {
            if (Equals(field, value)) return;
            field = value;
            this.HandlePropertyChanged(nameof(MetasSensor));
        }
    }

    public MetasAlarmePulverizacao MetasAlarme
    {
        get => field;
        private set
        {
            if (Equals(field, value)) return;
            field = value;
            this.HandlePropertyChanged(nameof(MetasAlarme));
        }
    }

    public IndicadoresPulverizacao Indicadores
    {
        get => field;
        private set
        {
            if (Equals(field, value)) return;
            field = value;
            this.HandlePropertyChanged(nameof(Indicadores));
        }
    }

    /// <summary>
    /// The setter is protected, so subclasses may replace the whole set. Within this class it is
    /// only refreshed in place through SubstituirValores.
    /// </summary>
    public SensoresPulverizacao Sensores
    {
        get => field;
        protected set
        {
            if (Equals(field, value)) return;
            field = value;
            this.HandlePropertyChanged(nameof(Sensores));
        }
    }

    public ParametroTipoAplicacaoPulverizacao Parametros
    {
        get => field;
        protected set
        {
            if (Equals(field, value)) return;
            field = value;
            this.HandlePropertyChanged(nameof(Parametros));
        }
    }

    /// <summary>
    /// Unlike the live Parametros, this set is publicly settable and is what both commands send, so
    /// edits stay out of the live set until saved.
    /// </summary>
    public ParametroTipoAplicacaoPulverizacao ParametrosEditavel
    {
        get => field;
        set
        {
            if (Equals(field, value)) return;
            field = value;
            this.HandlePropertyChanged(nameof(ParametrosEditavel));
        }
    }

    public MetasIndicadorPulverizacao MetasIndicadorEditavel
    {
        get => field;
        private set
        {
            if (Equals(field, value)) return;
            field = value;
            this.HandlePropertyChanged(nameof(MetasIndicadorEditavel));
        }
    }

    public MetasSensorPulverizacao MetasSensorEditavel
    {
        get => field;
        private set
        {
            if (Equals(field, value)) return;
            field = value;
            this.HandlePropertyChanged(nameof(MetasSensorEditavel));
        }
    }

    public MetasAlarmePulverizacao MetasAlarmeEditavel
    {
        get => field;
        private set
        {
            if (Equals(field, value)) return;
            field = value;
            this.HandlePropertyChanged(nameof(MetasAlarmeEditavel));
        }
    }


    public ICommand ComandoAlteraParametroPulverizacao { get; }
    public ICommand ComandoAlteraMetas { get; }

    /// <summary>
    /// Only SetPerspectiveMode changes this value.
    /// </summary>
    public bool PerspectiveMode
    {
        get => field;
        private set
        {
            if (field == value) return;
            field = value;
            this.HandlePropertyChanged(nameof(PerspectiveMode));
        }
    }

    public bool NavigationMode
    {
        get => field;
        private set
        {
            if (field == value) return;
            field = value;
            this.HandlePropertyChanged(nameof(NavigationMode));
        }
    }

    /// <summary>
    /// ControladorAlterado recomputes this on every controller update from the speed and
    /// VelocidadeMinima.
    /// </summary>
    public bool UpdateFloorLines
    {
        get => field;
        set
        {
            if (field == value) return;
            field = value;
            this.HandlePropertyChanged(nameof(UpdateFloorLines));
        }
    }

    /// <summary>
    /// Indicadores passados para as telas
    /// Consolida os indicadores da sessão deste dispositivo com os das demais sessões do tipo de aplicação de pulverização.
    /// </summary>
    public IndicadoresPulverizacao IndicadoresParaTela
    {
        get => field;
        set
        {
            if (Equals(field, value)) return;
            field = value;
            this.HandlePropertyChanged(nameof(IndicadoresParaTela));
        }
    } = new IndicadoresPulverizacao();

    /// <summary>
    /// Worked time plus stopped time from the screen indicators. Transfer time is not included. It
    /// is recomputed by CalcularIndicadoresTela.
    /// </summary>
    public float? TrabalhoTotal
    {
        get => field;
        private set
        {
            if (Nullable.Equals(field, value)) return;
            field = value;
            this.HandlePropertyChanged(nameof(TrabalhoTotal));
        }
    }

    public bool MenuEnabled
    {
        get => field;
        set
        {
            if (field == value) return;
            field = value;
            this.HandlePropertyChanged(nameof(MenuEnabled));
        }
    } = true;

    public bool TestarSemEletronica
    {
        get => field;
        set
        {
            if (field == value) return;
            field = value;
            this.HandlePropertyChanged(nameof(TestarSemEletronica));
        }
    } = false;

    /// <summary>
    /// Sums of seven indicators over every session of the work item except the controller's own. It
    /// is rebuilt only by CriarIndicadoresOutrasSecoesDeTrabalho, so later updates to those
    /// sessions are not reflected.
    /// </summary>
    private IndicadoresPulverizacao indicadoresOutrasSecoesDeTrabalho = new IndicadoresPulverizacao();

    /// <summary>
    /// Used by the alarm handlers to drop alarms that belong to another application type.
    /// </summary>
    protected static IdentidadeTipoAplicacao IdentidadeTipoAplicacao
        => FabricaIdentidadeTipoAplicacao.Pulverizacao;

    /// <summary>
    /// Keeps the rule that perspective mode implies navigation mode. NavigationMode is set first,
    /// so listeners reacting to PerspectiveMode already see navigation on. Leaving perspective mode
    /// does not turn navigation off.
    /// </summary>
    public void SetPerspectiveMode(bool perspectiveMode)
    {
        if (perspectiveMode)
        {
            NavigationMode = true;
            PerspectiveMode = true;
        }
        else
        {
            PerspectiveMode = false;
        }
    }

    /// <summary>
    /// While perspective mode is on, requests are ignored. For example, SetNavigationMode(false)
    /// does nothing until SetPerspectiveMode(false) has been called.
    /// </summary>
    public void SetNavigationMode(bool navigationMode)
    {
        if (PerspectiveMode)
        {
            return;
        }

        NavigationMode = navigationMode;
    }

    /// <summary>
    /// Sends the live parameters to the controller, as the device change does with the
    /// configuration's collection.
    /// </summary>
    public Task AlterarParametrosPulverizacao()
    {
        // Uses the live Parametros, not ParametrosEditavel. The collection must be replaced before
        // the base AlterarParametros call so that call sees the new values.
        Controlador.ConfiguracaoControlador.ColecaoParametros = new ColecaoParametroTipoAplicacao(Parametros.ListarParametros());
        return AlterarParametros();
    }

    protected override void ControladorInicializado()
    {
        // Loads all live sets from the controller with notify false. The editable sets are then
        // seeded from them by Clone.
        MetasIndicador.SubstituirValores(Controlador.ConfiguracaoControlador.ColecaoMetaIndicador.ListaMetas, false);
        MetasSensor.SubstituirValores(Controlador.ConfiguracaoControlador.ColecaoMetaSensor.ListaMetas, false);
        MetasAlarme.SubstituirValores(Controlador.ConfiguracaoControlador.ColecaoMetaAlarme.ListaMetas, false);
        Indicadores.SubstituirValores(Controlador.ConfiguracaoControlador.SessaoDeTrabalho.ColecaoValorIndicador.ListaIndicadores, false);
        Sensores.SubstituirValores(Controlador.StatusControlador.Sensores, false);
        Parametros.SubstituirValores(Controlador.ConfiguracaoControlador.ColecaoParametros.ListaParametros, false);

        MetasIndicadorEditavel = MetasIndicador.Clone();
        MetasSensorEditavel = MetasSensor.Clone();
        MetasAlarmeEditavel = MetasAlarme.Clone();
        ParametrosEditavel = Parametros.Clone();

        // Disposing any earlier subscriptions before registering again keeps a repeated
        // initialization from leaving duplicate handlers on the bus.
        disposable?.Dispose();

        disposable = new DisposableContainer
        {
            Bus.RegisterEventHandler<SessaoDeTrabalhoAlterada>(
                EventoSessaoDeTrabalhoAlterada),
            Bus.RegisterEventHandler<ApontamentoAlarmeResumidoAlterada<SensoresPulverizacao>>(
                EventoAlarmeResumidoAlterado),
            Bus.RegisterEventHandler<ApontamentoAlarmeAlterada<SensoresPulverizacao>>(
                EventoAlarmeAlterado),
        };

        // Not awaited. The other-session totals and IndicadoresParaTela are filled in later, when
        // the query answers.
        CriarIndicadoresOutrasSecoesDeTrabalho();
    }

    protected override void ControladorFinalizado()
    {
        // Releases the bus subscriptions before the base disposal.
        disposable?.Dispose();

        base.Dispose();
    }

    protected override void ControladorAlterado()
    {
        // Here notify is true, unlike in initialization, so every controller update pushes the new
        // sensor and indicator values to listeners before the screen totals are recomputed.
        Sensores.SubstituirValores(Controlador.StatusControlador.Sensores, notify: true);
        Indicadores.SubstituirValores(Controlador.ConfiguracaoControlador.SessaoDeTrabalho.ColecaoValorIndicador.ListaIndicadores, notify: true);
        CalcularIndicadoresTela();
        // For example, a speed of 1.2 gives false and 1.5 gives true. The boundary value itself
        // enables the floor lines.
        UpdateFloorLines = !(Controlador.StatusControlador.Velocidade.Value < VelocidadeMinima);
    }

    protected override void SessaoDeTrabalhoAlterado()
    {
        // Recomputes the screen totals right after, so they follow the new session values.
        Indicadores.SubstituirValores(Controlador.ConfiguracaoControlador.SessaoDeTrabalho.ColecaoValorIndicador.ListaIndicadores, true);
        CalcularIndicadoresTela();
    }

    protected override void DispositivoAplicandoAlterado(DispositivoAplicando dispositivoAplicando)
    {
        // Only the live goal sets are replaced. The editable goal sets keep their current
        // contents.
        MetasIndicador.SubstituirValores(dispositivoAplicando.ColecaoMetaIndicador.ListaMetas, notify: false);
        MetasSensor.SubstituirValores(dispositivoAplicando.ColecaoMetaSensor.ListaMetas, notify: false);
        MetasAlarme.SubstituirValores(dispositivoAplicando.ColecaoMetaAlarme.ListaMetas, notify: false);
    }

    protected override void DispositivoControlandoAlterado(DispositivoControlando dispositivoControlando)
    {
        if (Controlador is null)
        {
            return;
        }

        // Both the live and the editable parameters are reloaded from the configuration
        // collection, which discards any unsaved edits in ParametrosEditavel.
        Parametros.SubstituirValores(Controlador.ConfiguracaoControlador.ColecaoParametros.ListaParametros, notify: false);
        ParametrosEditavel.SubstituirValores(Controlador.ConfiguracaoControlador.ColecaoParametros.ListaParametros, notify: false);

        // The configuration's typed parameters are compared with the freshly loaded set. When they
        // differ, the collection is rebuilt from Parametros.ListarParametros.
        var parametros = Controlador.ConfiguracaoControlador.ObterParametro<ParametroTipoAplicacaoPulverizacao>();

        if (!parametros.Equals(Parametros))
        {
            Controlador.ConfiguracaoControlador.ColecaoParametros = new ColecaoParametroTipoAplicacao(Parametros.ListarParametros());
        }
    }

    private async Task CriarIndicadoresOutrasSecoesDeTrabalho()
    {
        if (Controlador is null)
        {
            return;
        }

        // Busca outras sessões do mesmo trabalho e acumula os indicadores de execução
        var consultaSessoesDeTrabalho = new ObterTodasSessoesDeTrabalhoPorTrabalhoPorAplicacao(
            Controlador.Identidade.IdentidadeDispositivo,
            Controlador.ConfiguracaoControlador.SessaoDeTrabalho.IdentidadeTrabalhoPorAplicacaoApontado,
            0,
            100,
            false);

        // The arguments 0, 100 and false are passed unchanged to the query.
        var consulta = await Bus.Send(consultaSessoesDeTrabalho).WithSync();

        // On failure the warning is shown and the earlier totals in
        // indicadoresOutrasSecoesDeTrabalho and IndicadoresParaTela stay as they were.
        if (!consulta.TryGetValue(out var listaSessoesDeTrabalho, out var aviso))
        {
            await this.MessageDialog.ShowAsync(
                "Sessões de trabalho não encontradas " + aviso.ToString()).WithSync();

            return;
        }

        // Each summed field starts at 0 rather than null. Adding a value to a null nullable number
        // yields null, which would wipe the whole sum.
        indicadoresOutrasSecoesDeTrabalho = new IndicadoresPulverizacao
        {
            AreaPercorridaHectare = 0,
            RendimentoHectare = 0,
            TempoTrabalhado = 0,
            TempoTranslado = 0,
            TempoParado = 0,
            MediaDoseRealPorTrabalho = 0,
            MediaErroDosePorTrabalho = 0,
            QuantidadeProdutoGasto = 0,
            NivelTanqueAtual = 0,
            AreaAplicada = 0,
            AreaTotal = 0,
            ProdutoTotalAplicado = 0,
            DistanciaAplicada = 0,
            DistanciaPercorrida = 0,
            QuantidadedeCalibracao = 0,
            QuantidadedeAbastecimento = 0,
            ProdutoAplicado = 0
        };

        var sessoesDeTrabalho = listaSessoesDeTrabalho.Itens.ToArray();

        foreach (var sessaoDeTrabalho in sessoesDeTrabalho)
        {
            // The controller's own session is skipped because CalcularIndicadoresTela adds its
            // live values separately. Counting it here would double it.
            if (sessaoDeTrabalho.Identidade == Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Identidade)
            {
                continue;
            }

            var indicadores = new IndicadoresPulverizacao();

            indicadores.SubstituirValores(sessaoDeTrabalho.ColecaoValorIndicador.ListaIndicadores, false);

            // Each session contributes GetValueOrDefault, so a session with no value adds 0. Only
            // these seven indicators are summed; the other fields set to 0 above stay at 0.
            indicadoresOutrasSecoesDeTrabalho.AreaAplicada
                = indicadoresOutrasSecoesDeTrabalho.AreaAplicada + indicadores.AreaAplicada.GetValueOrDefault();

            indicadoresOutrasSecoesDeTrabalho.AreaPercorridaHectare
                = indicadoresOutrasSecoesDeTrabalho.AreaPercorridaHectare + indicadores.AreaPercorridaHectare.GetValueOrDefault();

            indicadoresOutrasSecoesDeTrabalho.DistanciaAplicada
                = indicadoresOutrasSecoesDeTrabalho.DistanciaAplicada + indicadores.DistanciaAplicada.GetValueOrDefault();

            indicadoresOutrasSecoesDeTrabalho.DistanciaPercorrida
                = indicadoresOutrasSecoesDeTrabalho.DistanciaPercorrida + indicadores.DistanciaPercorrida.GetValueOrDefault();

            indicadoresOutrasSecoesDeTrabalho.TempoParado
                = indicadoresOutrasSecoesDeTrabalho.TempoParado + indicadores.TempoParado.GetValueOrDefault();

            indicadoresOutrasSecoesDeTrabalho.TempoTrabalhado
                = indicadoresOutrasSecoesDeTrabalho.TempoTrabalhado + indicadores.TempoTrabalhado.GetValueOrDefault();

            indicadoresOutrasSecoesDeTrabalho.TempoTranslado
                = indicadoresOutrasSecoesDeTrabalho.TempoTranslado + indicadores.TempoTranslado.GetValueOrDefault();
        }

        // A new object is assigned first so listeners of IndicadoresParaTela get a property change
        // before the values are filled.
        IndicadoresParaTela = new IndicadoresPulverizacao();
        CalcularIndicadoresTela();
    }

    private void CalcularIndicadoresTela()
    {
        // Each value is the live session value plus the other-session sum. For example, own
        // AreaAplicada 3.0 plus other sessions 2.5 gives 5.5. RendimentoHectare is taken from the
        // current session only.
        IndicadoresParaTela.SubstituirValores(
        [
            new ValorIndicador(FabricaIdentidadeIndicadorPulverizacao.AreaAplicada,
                Indicadores.AreaAplicada.GetValueOrDefault()
                + indicadoresOutrasSecoesDeTrabalho.AreaAplicada.GetValueOrDefault()),

            new ValorIndicador(FabricaIdentidadeIndicadorPulverizacao.AreaPercorridaHectare,
                Indicadores.AreaPercorridaHectare.GetValueOrDefault()
                + indicadoresOutrasSecoesDeTrabalho.AreaPercorridaHectare.GetValueOrDefault()),

            new ValorIndicador(FabricaIdentidadeIndicadorPulverizacao.DistanciaAplicada,
                Indicadores.DistanciaAplicada.GetValueOrDefault()
                + indicadoresOutrasSecoesDeTrabalho.DistanciaAplicada.GetValueOrDefault()),

            new ValorIndicador(FabricaIdentidadeIndicadorPulverizacao.DistanciaPercorrida,
                Indicadores.DistanciaPercorrida.GetValueOrDefault()
                + indicadoresOutrasSecoesDeTrabalho.DistanciaPercorrida.GetValueOrDefault()),

            new ValorIndicador(FabricaIdentidadeIndicadorPulverizacao.TempoParado,
                Indicadores.TempoParado.GetValueOrDefault() +
                indicadoresOutrasSecoesDeTrabalho.TempoParado.GetValueOrDefault()),

            new ValorIndicador(FabricaIdentidadeIndicadorPulverizacao.TempoTrabalhado,
                Indicadores.TempoTrabalhado.GetValueOrDefault()
                + indicadoresOutrasSecoesDeTrabalho.TempoTrabalhado.GetValueOrDefault()),

            new ValorIndicador(FabricaIdentidadeIndicadorPulverizacao.TempoTranslado,
                Indicadores.TempoTranslado.GetValueOrDefault()
                + indicadoresOutrasSecoesDeTrabalho.TempoTranslado.GetValueOrDefault()),

            new ValorIndicador(FabricaIdentidadeIndicadorPulverizacao.RendimentoHectare,
                Indicadores.RendimentoHectare.GetValueOrDefault()),
        ], true);

        // For example, 40 worked plus 10 stopped gives 50. A missing value counts as 0.
        TrabalhoTotal = IndicadoresParaTela.TempoTrabalhado.GetValueOrDefault() +
                        IndicadoresParaTela.TempoParado.GetValueOrDefault();
    }

    /// <summary>
    /// If there is no controller or no controlling device, it returns without any dialog. Otherwise
    /// it stores ParametrosEditavel on the device through the repository and shows the result's
    /// text.
    /// </summary>
    private async Task ComandoAlterarParametroPulverizacao()
    {
        if (Controlador is null)
        {
            return;
        }

        var dispositivoControlando =
            await this.ObterDispositivoControlando<ParametroTipoAplicacaoPulverizacao>().WithSync();

        if (dispositivoControlando == null)
        {
            return;
        }

        dispositivoControlando.Parametros = ParametrosEditavel;

        var alterarDispositivoControlando =
            await RepositorioDispositivoControlandoPulverizacao.Alterar(Bus,
                dispositivoControlando.Identidade.IdentidadeDispositivo, dispositivoControlando).WithSync();

        await this.MessageDialog.ShowAsync(
            alterarDispositivoControlando.ToString()).WithSync();
    }

    /// <summary>
    /// Fetches the applying device for this session's device. On success it sets the editable
    /// parameters and three goal collections, saves through the repository and shows the result. On
    /// failure it shows the warning under an error title.
    /// </summary>
    private async Task ComandoAlteraMetasPulverizacao()
    {
        var resultadoObterDispositivoAplicando =
            await RepositorioDispositivoAplicandoPulverizacao.Obter(Bus, SessaoDoDispositivo.Identidade.IdentidadeDispositivo, SessaoDoDispositivo.Identidade.IdentidadeDispositivo).WithSync();

        if (resultadoObterDispositivoAplicando.TryGetValue(out var dispositivoAplicando, out var aviso))
        {
            dispositivoAplicando.Parametros = ParametrosEditavel;
            dispositivoAplicando.ColecaoMetaIndicador = new(MetasIndicadorEditavel.ListarMetas());
            dispositivoAplicando.ColecaoMetaSensor = new(MetasSensorEditavel.ListarMetas());
            dispositivoAplicando.ColecaoMetaAlarme = new(MetasAlarmeEditavel.ListarMetas());

            var alterarDispositivoAplicando =
                await RepositorioDispositivoAplicandoPulverizacao.Alterar(
                    Bus,
                    SessaoDoDispositivo.Identidade.IdentidadeDispositivo,
                    dispositivoAplicando).WithSync();

            await this.MessageDialog.ShowAsync(
                alterarDispositivoAplicando.ToString()).NoSync();
        }
        else
        {
            await this.MessageDialog.ShowAsync(
                aviso.ToString(), "Erro: Obter Dispositivo Aplicando").NoSync();
        }
    }

    /// <summary>
    /// Alarms are kept only when they belong to this controller's device and to the Pulverizacao
    /// application type. Any other alarm, or any alarm arriving with no controller, is dropped.
    /// </summary>
    private Task EventoAlarmeAlterado(ApontamentoAlarmeAlterada<SensoresPulverizacao> notification,
        CancellationToken cancellationToken)
    {
        if (Controlador is null
            || notification.ApontamentoAlarme.Identidade.IdentidadeDispositivoAplicando.IdentidadeDispositivo != Controlador.Identidade.IdentidadeDispositivo
            || notification.ApontamentoAlarme.Identidade.IdentidadeDispositivoAplicando.IdentidadeTipoAplicacao != IdentidadeTipoAplicacao)
        {
            return Task.CompletedTask;
        }

        // Post queues the list add and the popup event onto the synchronization context instead of
        // running them in the bus handler. The handler therefore returns completed without waiting
        // for them. The item is added before ShowPopupAlarme fires, so subscribers already find it
        // in the list.
        SynchronizationContext.Post(_ =>
        {
            ListaApontamentoAlarmes.Add(notification.ApontamentoAlarme.CriarApontamentoAlarme());

            ShowPopupAlarme?.Invoke(notification);
        }, null);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Same filter and posting as EventoAlarmeAlterado, applied to the summary alarm list and
    /// ShowPopupAlarmeResumido.
    /// </summary>
    private Task EventoAlarmeResumidoAlterado(ApontamentoAlarmeResumidoAlterada<SensoresPulverizacao> notification,
        CancellationToken cancellationToken)
    {
        if (Controlador is null
            || notification.ApontamentoAlarmeResumido.Identidade.IdentidadeDispositivoAplicando.IdentidadeDispositivo != Controlador.Identidade.IdentidadeDispositivo
            || notification.ApontamentoAlarmeResumido.Identidade.IdentidadeDispositivoAplicando.IdentidadeTipoAplicacao != IdentidadeTipoAplicacao)
        {
            return Task.CompletedTask;
        }

        SynchronizationContext.Post(_ =>
        {
            ListaApontamentoAlarmesResumido.Add(notification.ApontamentoAlarmeResumido.CriarApontamentoAlarmeResumido());

            ShowPopupAlarmeResumido?.Invoke(notification);
        }, null);

        return Task.CompletedTask;
    }

    private Task EventoSessaoDeTrabalhoAlterada(SessaoDeTrabalhoAlterada notification,
        CancellationToken cancellationtoken)
    {
        // Only the controller's own work session is taken; any other session is ignored.
        if (Controlador is null
            || notification.Sessao.Identidade != Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Identidade)
        {
            return Task.CompletedTask;
        }

        // Indicadores is updated with notify false and CalcularIndicadoresTela is not called here,
        // so IndicadoresParaTela keeps its values until the next ControladorAlterado or
        // SessaoDeTrabalhoAlterado.
        Indicadores.SubstituirValores(notification.Sessao.ColecaoValorIndicador.ListaIndicadores, false);

        return Task.CompletedTask;
    }

}
