/*
 * Runs a simulated-speed spray test for a controlled device. OnRunStarting loads dose, width,
 * speed and tank values from the device parameters, resolves the flow controller and the general
 * and section valve outputs, and builds StatusDasSessoes in step with idValvulas. The commands
 * compute a target flow from dose, speed and open width and send it over the Bus to the
 * incremental flow controller. They also switch valves through transistor outputs (controller type
 * 2) or H-bridge outputs (type 1). Flow-status events, handled on the stored
 * SynchronizationContext, turn the measured flow into a real dose and a dose error. Status,
 * SetDoseManualEnabled and the two parallel lists are the state these paths share, so
 * OnRunStarting must run before any command indexes a section.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Solribex;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.ComponentesTeorico;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloPulverizacao.TiposAplicacao;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SaidasPonteH;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SaidasPonteH.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SaidasTransistor;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SaidasTransistor.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloFrequencia.ControladoresFluxoIncremental;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloFrequencia.ControladoresFluxoIncremental.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloFrequencia.ControladoresFluxoIncremental.Eventos;
using Solribex.Maquina.Mensagens;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Microcontroladores.Dados;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;
using Solribex.Threading;
using Solribex.Mathematics.Model.Dimensions.Length;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Pulverizacao
{
    public class ModeloApresentacaoSimularVelocidade : ModeloApresentacaoConfiguracaoDispositivoControlando
    {
        #region Args

        /// <summary>
        /// Target of every AlterarComandoControladorFluxoIncremental sent here, and the identity
        /// the flow-status handler compares events against. OnRunStarting sets it from
        /// ComponenteTeorico1 or from the lowest-numbered controller the Bus reports.
        /// </summary>
        private IdentidadeComponente idControladorFluxoIncremental = new IdentidadeComponente();
        /// <summary>
        /// One output identity per section, in the same order as StatusDasSessoes; commands use an
        /// index found in StatusDasSessoes to address this list.
        /// </summary>
        private readonly List<IdentidadeComponente> idValvulas = [];
        /// <summary>
        /// General valve output, switched together with the sections when the simulation starts or
        /// stops; it is the only output that InverterValvula affects.
        /// </summary>
        private IdentidadeComponente idValvulaGeral = new();
        /// <summary>
        /// Context the flow-status handler switches to before writing bound properties, because Bus
        /// events may arrive on another thread.
        /// </summary>
        private readonly SynchronizationContext synchronizationContext;
        /// <summary>
        /// Holds the event subscription made by the latest OnRunStarting; each new run disposes the
        /// previous container before storing its own.
        /// </summary>
        private DisposableContainer disposable;
        #endregion

        #region PopertyChanged

        [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float _larguraDaAplicacao;

        [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float _litrosPorMinutoTeorico;

        [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float _doseTeoricaLt;

        [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float _litrosPorMinutoReal;

        [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float _litrosPorMinutoRealFiltrado;

        [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float _doseRealLt;

        [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float _erroDaDose;

        [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float _velocidadeSimulada;

        [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float _capacidadeTanque;

        [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float _produtoNoTanque;

        [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _status;

        [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _setDoseEnabled;

        [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _setDoseManualEnabled;

        [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _velocidadeBaixa;

        [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float _litrosPorMinutoManual;

        [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ICommand _comandoVelocidadeSimulada;

        [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ICommand _comandoSetDoseTeorica;

        [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ICommand _comandoIniciarVelocidadeSimulada;

        [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ICommand _comandoAlterarStatusSecao;

        [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ICommand _comandoAlterarPonteciaManual;

        /// <summary>
        /// Sections shown on screen, parallel to idValvulas. An item's Status marks its valve as
        /// open, and when RetornoCalibrado is not true the widths of open items form the width used
        /// for flow and dose.
        /// </summary>
        public ObservableCollection<ConfiguracaoSecao> StatusDasSessoes { get; } = [];

        /// <summary>
        /// Every command is wrapped in a SynchronizedCommand with IncomingAndOutgoingInvocation,
        /// and the context is kept for the event handler, which is not a command.
        /// </summary>
        public ModeloApresentacaoSimularVelocidade(Bus bus, MessageDialog messageDialog, NavigationController navigationController, SynchronizationContext synchronizationContext) : base(bus, messageDialog, navigationController)
        {
            ComandoAlterarStatusSecao = new SynchronizedCommand(FuncaoComandoAlterarStatusSecao, SynchronizationBehavior.IncomingAndOutgoingInvocation, true);
            ComandoSetDoseTeorica = new SynchronizedCommand(FuncaoAlterarComandoDose, SynchronizationBehavior.IncomingAndOutgoingInvocation, true);
            ComandoVelocidadeSimulada = new SynchronizedCommand(FuncaoAlterarComandoVelocidadeSimulada, SynchronizationBehavior.IncomingAndOutgoingInvocation, true);
            ComandoIniciarVelocidadeSimulada = new SynchronizedCommand(FuncaoAlterarStatusSimularTrabalho, SynchronizationBehavior.IncomingAndOutgoingInvocation, true);
            ComandoAlterarPonteciaManual = new SynchronizedCommand(FuncaoAlterarPotenciaManual, SynchronizationBehavior.IncomingAndOutgoingInvocation, true);
            ComandoVoltar = new SynchronizedCommand(TaskVoltar, SynchronizationBehavior.IncomingAndOutgoingInvocation, true);
            this.synchronizationContext = synchronizationContext;
        }

        public float LarguraDaAplicacao
        {
            get => _larguraDaAplicacao;
            set
            {
                // This setter and those below return early on an equal value, so PropertyChanged
                // fires only on a real change.
                if (_larguraDaAplicacao == value) return;
                _larguraDaAplicacao = value;
                OnPropertyChanged();
            }
        }

        public float LitrosPorMinutoTeorico
        {
            get => _litrosPorMinutoTeorico;
            set
            {
                if (_litrosPorMinutoTeorico == value) return;
                _litrosPorMinutoTeorico = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Theoretical dose used as the target in CalcularLitrosControladorFluxo and as the
        /// reference for ErroDaDose.
        /// </summary>
        public float DoseTeoricaLt
        {
            get => _doseTeoricaLt;
            set
            {
                if (_doseTeoricaLt == value) return;
                _doseTeoricaLt = value;
                // A new dose enables the apply-dose command before the change is announced, so the
                // binding sees both updates together.
                this.OnDoseTeoricaLtChanged();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Last accepted flow reading from the controller; it is zeroed when a reading is rejected
        /// or the simulation stops.
        /// </summary>
        public float LitrosPorMinutoReal
        {
            get => _litrosPorMinutoReal;
            private set
            {
                if (_litrosPorMinutoReal == value) return;
                _litrosPorMinutoReal = value;
                OnPropertyChanged();
            }
        }

        public float LitrosPorMinutoRealFiltrado
        {
            get => _litrosPorMinutoRealFiltrado;
            private set
            {
                if (_litrosPorMinutoRealFiltrado == value) return;
                _litrosPorMinutoRealFiltrado = value;
                OnPropertyChanged();
            }
        }

        public float DoseRealLt
        {
            get => _doseRealLt;
            private set
            {
                if (_doseRealLt == value) return;
                _doseRealLt = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Percentage deviation of real from theoretical dose, positive when under-dosing:
        /// theoretical 100 and real 90 give (100 - 90) / 100 * 100 = 10.
        /// </summary>
        public float ErroDaDose
        {
            get => _erroDaDose;
            private set
            {
                if (_erroDaDose == value) return;
                _erroDaDose = value;
                OnPropertyChanged();
            }
        }

        public float VelocidadeSimulada
        {
            get => _velocidadeSimulada;
            set
            {
                if (_velocidadeSimulada == value) return;
                _velocidadeSimulada = value;
                OnPropertyChanged();
            }
        }

        public float CapacidadeTanque
        {
            get => _capacidadeTanque;
            set
            {
                if (_capacidadeTanque == value) return;
                _capacidadeTanque = value;
                OnPropertyChanged();
            }
        }

        public float ProdutoNoTanque
        {
            get => _produtoNoTanque;
            set
            {
                if (_produtoNoTanque == value) return;
                _produtoNoTanque = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True while the simulation runs. Section toggles require it, and
        /// CalcularLitrosControladorFluxo sends nothing without it unless asked to initialise.
        /// </summary>
        public bool Status
        {
            get => _status;
            set
            {
                if (_status == value) return;
                _status = value;
                OnPropertyChanged();
            }
        }

        public bool SetDoseEnabled
        {
            get => _setDoseEnabled;
            set
            {
                if (_setDoseEnabled == value) return;
                _setDoseEnabled = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Manual mode, set only through this public setter. While true, every automatic flow
        /// recalculation returns early, and starting the simulation goes through
        /// FuncaoAlterarPotenciaManual instead.
        /// </summary>
        public bool SetDoseManualEnabled
        {
            get => _setDoseManualEnabled;
            set
            {
                if (_setDoseManualEnabled == value) return;
                _setDoseManualEnabled = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set to true at the start of each run and not changed elsewhere in this class.
        /// </summary>
        public bool VelocidadeBaixa
        {
            get => _velocidadeBaixa;
            private set
            {
                if (_velocidadeBaixa == value) return;
                _velocidadeBaixa = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set to 3 at the start of each run; the setter is private.
        /// </summary>
        public float LitrosPorMinutoManual
        {
            get => _litrosPorMinutoManual;
            private set
            {
                if (_litrosPorMinutoManual == value) return;
                _litrosPorMinutoManual = value;
                OnPropertyChanged();
            }
        }

        public ICommand ComandoVelocidadeSimulada
        {
            get => _comandoVelocidadeSimulada;
            set
            {
                if (Equals(_comandoVelocidadeSimulada, value)) return;
                _comandoVelocidadeSimulada = value;
                OnPropertyChanged();
            }
        }

        public ICommand ComandoSetDoseTeorica
        {
            get => _comandoSetDoseTeorica;
            set
            {
                if (Equals(_comandoSetDoseTeorica, value)) return;
                _comandoSetDoseTeorica = value;
                OnPropertyChanged();
            }
        }

        public ICommand ComandoIniciarVelocidadeSimulada
        {
            get => _comandoIniciarVelocidadeSimulada;
            set
            {
                if (Equals(_comandoIniciarVelocidadeSimulada, value)) return;
                _comandoIniciarVelocidadeSimulada = value;
                OnPropertyChanged();
            }
        }

        public ICommand ComandoAlterarStatusSecao
        {
            get => _comandoAlterarStatusSecao;
            set
            {
                if (Equals(_comandoAlterarStatusSecao, value)) return;
                _comandoAlterarStatusSecao = value;
                OnPropertyChanged();
            }
        }

        public ICommand ComandoAlterarPonteciaManual
        {
            get => _comandoAlterarPonteciaManual;
            set
            {
                if (Equals(_comandoAlterarPonteciaManual, value)) return;
                _comandoAlterarPonteciaManual = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region CallBacks
        /// <summary>
        /// Resets the screen for the current device after the base start-up. It does nothing
        /// further when IdControladorPulv or DispositivoControlando is null.
        /// </summary>
        protected override async Task OnRunStarting(IdentidadeTipoControlador input)
        {
            await base.OnRunStarting(input).WithSync();
            if (this.IdControladorPulv != null && DispositivoControlando != null)
            {
                var disposable = new DisposableContainer();
                VelocidadeBaixa = true;
                // Only controller types 1 and 2 subscribe to flow-status events. For 0, 3 or any
                // other value no handler is registered, so the real flow and dose readings stay at
                // zero.
                switch (IdControladorPulv.Valor)
                {
                    case 0:
                    case 3:
                        break;
                    case 1:
                    case 2:
                        disposable.Add(Bus.RegisterEventHandler<StatusControladorFluxoIncrementalAlterado>(FuncaoEventoStatusControladorFluxoIncrementalAlterado));
                        break;
                }
                // Disposing the old container before replacing it keeps repeated runs from
                // stacking event handlers.
                this.disposable?.Dispose();
                this.disposable = disposable;

                // Takes the first configured dose among Dose1, Dose2 and Dose3, or 0. Setting it
                // enables SetDoseEnabled through OnDoseTeoricaLtChanged, which the next line turns
                // back off.
                DoseTeoricaLt = DispositivoControlando.Parametros.Dose1 ?? DispositivoControlando.Parametros.Dose2 ?? DispositivoControlando.Parametros.Dose3 ?? 0;
                SetDoseEnabled = false;

                LitrosPorMinutoManual = 3f;
                // Full width is the sum of every section's Largura, whether open or not; it is
                // used directly when RetornoCalibrado is true.
                LarguraDaAplicacao = (float)DispositivoControlando.Secoes.Sum(x => x.Largura.Value);

                VelocidadeSimulada = (float)(DispositivoControlando.Parametros.VelocidadeDeSimulacao ?? 0);
                // Capacity falls back to 1000 when not configured, and the tank starts full.
                CapacidadeTanque = (float)(DispositivoControlando.Parametros.CapacidadeDoTanque ?? 1000);
                ProdutoNoTanque = CapacidadeTanque;
                // The simulation starts stopped, so CalcularLitrosControladorFluxo refuses to send
                // until Status is set or inicializar is passed.
                Status = false;

                // ComponenteTeorico1 is used as the flow controller only when it has a nonzero
                // microcontroller; otherwise the controller is looked up over the Bus.
                if (DispositivoControlando.ComponenteTeorico1.IdentidadeComponente == null || DispositivoControlando.ComponenteTeorico1.IdentidadeComponente.IdentidadeMicrocontrolador.Valor == 0)
                {
                    await ObterComponentesParaLigarFluxo().WithSync();
                }
                else
                {
                    idControladorFluxoIncremental = DispositivoControlando.ComponenteTeorico1.IdentidadeComponente;
                }
                // Both lists are cleared together because every branch below fills them in step,
                // one entry each per section.
                this.idValvulas.Clear();
                this.StatusDasSessoes.Clear();
                // When the first section has a configured valve with a nonzero microcontroller,
                // configured identities are used. The general valve comes from ComponenteTeorico2,
                // each section uses its own ComponenteTeorico0, and a missing identity becomes an
                // empty one. Secoes[0] is read here, so the device needs at least one section.
                if (DispositivoControlando.Secoes[0].ComponenteTeorico0.IdentidadeComponente != null && DispositivoControlando.Secoes[0].ComponenteTeorico0.IdentidadeComponente.IdentidadeMicrocontrolador.Valor != 0)
                {
                    idValvulaGeral = DispositivoControlando.ComponenteTeorico2.IdentidadeComponente ?? new IdentidadeComponente();

                    for (int i = 0; i < DispositivoControlando.Secoes.Count; i++)
                    {
                        this.idValvulas.Add(DispositivoControlando.Secoes[i].ComponenteTeorico0.IdentidadeComponente ?? new IdentidadeComponente());
                        // Sections start closed; the LocalControlador value and the label both
                        // come from the one-based position i + 1.
                        this.StatusDasSessoes.Add(new ConfiguracaoSecao((LocalControlador)(i + 1), DispositivoControlando.Secoes[i].Largura, (i + 1).ToString(CultureInfo.InvariantCulture), false, false));
                    }
                }
                else if (IdControladorPulv.Valor == 1)
                {
                    // For H-bridge controllers the outputs are sorted by identity value. Output
                    // index 3 is the general valve, and outputs from index 4 on are given to
                    // sections in order. The count is capped by the outputs available: 6 sections
                    // with 8 outputs give max = min(10, 8) = 8, so only 4 sections get entries.
                    var results = await Bus.Send(new ObterTodasSaidasPonteH(DispositivoControlando.Identidade.IdentidadeDispositivo, null)).NoSync();
                    if (results.TryGetValue(out var saidas, out _))
                    {
                        saidas = [.. saidas.OrderBy(x => x.Identidade.Valor)];
                        idValvulaGeral = saidas[3].Identidade;
                        int max = DispositivoControlando.Secoes.Count + 4;
                        if (max > saidas.Length)
                        {
                            max = saidas.Length;
                        }
                        for (int i = 4; i < max; i++)
                        {
                            this.idValvulas.Add(saidas[i].Identidade);
                            // Label and LocalControlador follow the output position i + 1, so the
                            // first section shown here is labelled 5, and Secoes[i - 4] picks the
                            // matching section width.
                            this.StatusDasSessoes.Add(new ConfiguracaoSecao((LocalControlador)(i + 1), DispositivoControlando.Secoes[i - 4].Largura, (i + 1).ToString(CultureInfo.InvariantCulture), false, false));
                        }
                    }
                }
                else if (IdControladorPulv.Valor == 2)
                {
                    // For transistor controllers output index 1 is the general valve and sections
                    // start at index 2. With 3 sections and 10 outputs, max = min(5, 10) = 5, so
                    // outputs 2 to 4 become sections 1 to 3.
                    var results = await Bus.Send(new ObterTodasSaidasTransistor(DispositivoControlando.Identidade.IdentidadeDispositivo, null)).NoSync();
                    if (results.TryGetValue(out var saidas, out _))
                    {
                        saidas = [.. saidas.OrderBy(x => x.Identidade.Valor)];
                        idValvulaGeral = saidas[1].Identidade;
                        int max = DispositivoControlando.Secoes.Count + 2;
                        if (max > saidas.Length)
                        {
                            max = saidas.Length;
                        }
                        for (int i = 2; i < max; i++)
                        {
                            this.idValvulas.Add(saidas[i].Identidade);
                            // The initial open state is read from the output itself: a current
                            // Potencia above 50 shows the section as open.
                            this.StatusDasSessoes.Add(new ConfiguracaoSecao((LocalControlador)(i - 1), DispositivoControlando.Secoes[i - 2].Largura, (i - 1).ToString(CultureInfo.InvariantCulture), saidas[i].Status.Potencia > 50, false));
                        }
                    }
                }
                // If no valve was found, every section gets an empty identity. This keeps
                // StatusDasSessoes and idValvulas the same length, which the index-based loops
                // below rely on.
                if (this.idValvulas.Count == 0)
                {
                    idValvulaGeral = new IdentidadeComponente();
                    for (int i = 0; i < DispositivoControlando.Secoes.Count; i++)
                    {
                        this.idValvulas.Add(new IdentidadeComponente());
                        this.StatusDasSessoes.Add(new ConfiguracaoSecao((LocalControlador)(i + 1), DispositivoControlando.Secoes[i].Largura, (i + 1).ToString(CultureInfo.InvariantCulture), false, false));
                    }
                }
            }
        }

        /// <summary>
        /// Leaving the screen marks the simulation stopped and sends the parameterless flow
        /// command. That is the same command used elsewhere when the target is zero or the
        /// simulation stops, and it goes out before the view is popped.
        /// </summary>
        private async Task TaskVoltar()
        {
            Status = false;
            if (DispositivoControlando != null)
            {
                await Bus.Send(new AlterarComandoControladorFluxoIncremental(DispositivoControlando.Identidade.IdentidadeDispositivo, idControladorFluxoIncremental, new ComandoControladorFluxoIncremental())).WithSync();
            }
            await NavigationController.PopAsync(this).WithSync();
        }

        /// <summary>
        /// Asks the Bus for all flow controllers of the device and keeps the one with the lowest
        /// identity value. If the request fails, idControladorFluxoIncremental keeps its previous
        /// value.
        /// </summary>
        private async Task ObterComponentesParaLigarFluxo()
        {
            var obter = await Bus.Send(new ObterTodosControladoresFluxoIncremental(DispositivoControlando.Identidade.IdentidadeDispositivo, null)).WithSync();
            if (obter.TryGetValue(out var controladorFluxo, out _))
            {
                controladorFluxo = [.. controladorFluxo.OrderBy(x => x.Identidade.Valor)];
                idControladorFluxoIncremental = controladorFluxo[0].Identidade;
            }
        }

        /// <summary>
        /// Calback do evento <see cref="StatusControladorFluxoIncrementalAlterado"/>
        /// </summary>
        /// <param name="notification"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        private async Task FuncaoEventoStatusControladorFluxoIncrementalAlterado(StatusControladorFluxoIncrementalAlterado notification, CancellationToken cancellationToken)
        {
            // The device check happens before the context switch, so events arriving with no
            // device loaded do no UI work.
            if (DispositivoControlando == null)
            {
                return;
            }
            await ContextSwitcher.SwitchTo(synchronizationContext);
            // Only events from the controller this screen commands are used; events from other
            // flow controllers on the bus are ignored.
            if (idControladorFluxoIncremental == notification.IdentidadeComponente)
            {
                // With a calibrated return the full width is used; otherwise only the widths of
                // sections currently shown as open count.
                float largura = LarguraDaAplicacao;
                if (DispositivoControlando.Parametros.RetornoCalibrado != true)
                    largura = (float)StatusDasSessoes.Where(x => x.Status).Sum(y => y.Largura.Value);
                // A reading is accepted only with nonzero speed and widths and a flow above 0.5.
                // Otherwise the dose, error and both flow readings are zeroed together.
                if (VelocidadeSimulada != 0 && LarguraDaAplicacao != 0 && largura != 0 && notification.StatusControladorFluxoIncremental.LitrosPorMinuto > 0.5f)
                {
                    LitrosPorMinutoReal = notification.StatusControladorFluxoIncremental.LitrosPorMinuto;
                    LitrosPorMinutoRealFiltrado = notification.StatusControladorFluxoIncremental.LitrosPorMinutoFiltrado;
                    // This is the inverse of the target formula in CalcularLitrosControladorFluxo,
                    // since L = dose * speed * width / 600 there. With 10 L/min, speed 10 and
                    // width 20 it gives 10 * 60 * 10 / 200 = 30.
                    DoseRealLt = (notification.StatusControladorFluxoIncremental.LitrosPorMinuto * 60f * 10) / (VelocidadeSimulada * largura);
                    ErroDaDose = ((DoseTeoricaLt - DoseRealLt) / DoseTeoricaLt) * 100f;

                    if (LitrosPorMinutoReal < 0.5f)
                    {
                        LitrosPorMinutoReal = 0;
                    }
                }
                else
                {
                    DoseRealLt = 0;
                    ErroDaDose = 0;
                    LitrosPorMinutoReal = 0;
                    LitrosPorMinutoRealFiltrado = 0;
                }
            }
        }
        #endregion

        #region Funçoes

        /// <summary>
        /// Recomputes and sends the flow target with inicializar set, so a new simulated speed is
        /// applied even while stopped. On an Ok reply the apply-dose command is enabled again.
        /// </summary>
        private async Task FuncaoAlterarComandoVelocidadeSimulada(object velocidade)
        {
            if (DispositivoControlando == null)
            {
                return;
            }
            if (await CalcularLitrosControladorFluxo(true).WithSync() == AvisosControladorFluxoIncremental.Ok)
            {
                SetDoseEnabled = true;
            }
        }

        /// <summary>
        /// Disables the apply-dose command, then, outside manual mode, resends the flow target for
        /// the current dose. Because inicializar is not passed, nothing is sent while the
        /// simulation is stopped; the reply is discarded.
        /// </summary>
        private async Task FuncaoAlterarComandoDose()
        {
            if (DispositivoControlando == null)
            {
                return;
            }
            SetDoseEnabled = false;
            if (SetDoseManualEnabled) return;
            _ = await CalcularLitrosControladorFluxo().WithSync();

        }

        /// <summary>
        /// Toggles Status first, then drives the flow controller and finally the valves. Stopping
        /// sends the parameterless flow command and zeroes the readings; starting sends a manual or
        /// a computed flow target.
        /// </summary>
        private async Task FuncaoAlterarStatusSimularTrabalho()
        {
            if (DispositivoControlando == null)
            {
                return;
            }
            Status = !Status;
            AvisosControladorFluxoIncremental aviso;
            if (Status == false)
            {
                aviso = await Bus.Send(new AlterarComandoControladorFluxoIncremental(DispositivoControlando.Identidade.IdentidadeDispositivo, idControladorFluxoIncremental, new ComandoControladorFluxoIncremental())).WithSync();
                DoseRealLt = 0;
                ErroDaDose = 0;
                LitrosPorMinutoReal = 0;
                LitrosPorMinutoRealFiltrado = 0;
            }
            else
            {
                if (SetDoseManualEnabled)
                {
                    // The literal 0 arrives boxed as an int, so FuncaoAlterarPotenciaManual's
                    // float test does not match and the parameterless flow command is sent.
                    aviso = await FuncaoAlterarPotenciaManual(0).WithSync();
                }
                else
                {
                    aviso = await CalcularLitrosControladorFluxo(true).WithSync();
                }
            }
            // On any non-Ok reply the error is shown and the valves are left as they were, while
            // Status keeps its already toggled value.
            if (aviso != AvisosControladorFluxoIncremental.Ok)
            {
                await MessageDialog.ShowAsync(aviso.ToString(), "Error alterando controlador fluxo", EventLevel.Error).WithSync();
                return;
            }
            // Transistor outputs take a power of 100 or 0. The general valve follows Status, or
            // its inverse when InverterValvula is true, while sections always follow Status.
            if (IdControladorPulv.Valor == 2)
            {
                bool statusGeral = Status;
                bool invert = DispositivoControlando.Parametros.InverterValvula ?? false;
                if (invert)
                {
                    statusGeral = !statusGeral;
                }
                await Bus.Send(new AlterarComandoSaidaTransistor(DispositivoControlando.Identidade.IdentidadeDispositivo, idValvulaGeral, new ComandoSaidaTransistor(statusGeral ? 100 : 0))).WithSync();
                for (byte i = 0; i < idValvulas.Count; i++)
                {
                    var avisoTeorico = await Bus.Send(new AlterarComandoSaidaTransistor(DispositivoControlando.Identidade.IdentidadeDispositivo, idValvulas[i], new ComandoSaidaTransistor(Status ? 100 : 0))).WithSync();
                    // A section's shown state changes only when its own output replies Ok, so a
                    // failed output keeps its previous state.
                    StatusDasSessoes[i].Status = avisoTeorico == AvisosSaidaTransistor.Ok ? Status : StatusDasSessoes[i].Status;
                }
            }
            else if (IdControladorPulv.Valor == 1)
            {
                // H-bridge outputs take power 100 and two opposite direction flags, with the same
                // inversion rule for the general valve as the transistor branch.
                bool statusGeral = Status;
                bool invert = DispositivoControlando.Parametros.InverterValvula ?? false;
                if (invert)
                {
                    statusGeral = !statusGeral;
                }
                await Bus.Send(new AlterarComandoSaidaPonteH(DispositivoControlando.Identidade.IdentidadeDispositivo, idValvulaGeral, new ComandoSaidaPonteH(100, statusGeral, !statusGeral))).WithSync();
                for (byte i = 0; i < idValvulas.Count; i++)
                {
                    var avisoTeorico = await Bus.Send(new AlterarComandoSaidaPonteH(DispositivoControlando.Identidade.IdentidadeDispositivo, idValvulas[i], new ComandoSaidaPonteH(100, Status, !Status))).WithSync();
                    StatusDasSessoes[i].Status = avisoTeorico == AvisosSaidaPonteH.Ok ? Status : StatusDasSessoes[i].Status;
                }
            }
        }

        /// <summary>
        /// Toggles one section's valve, only while the simulation runs. The new state is the
        /// inverse of the section's shown state.
        /// </summary>
        private async Task FuncaoComandoAlterarStatusSecao(object secao)
        {
            if (DispositivoControlando == null || !Status)
            {
                return;
            }
            if (secao is ConfiguracaoSecao secaoSelecionada)
            {
                // Ignores items that are not part of this screen's section list, since the index
                // below addresses idValvulas.
                if (!StatusDasSessoes.Contains(secaoSelecionada))
                {
                    return;
                }
                // The section's position in StatusDasSessoes is the index into idValvulas, which
                // holds only because OnRunStarting fills both lists in step.
                int index = StatusDasSessoes.IndexOf(secaoSelecionada);
                bool novoStatus = !secaoSelecionada.Status;

                if (IdControladorPulv.Valor == 2)
                {
                    var comando = await Bus.Send(new AlterarComandoSaidaTransistor(DispositivoControlando.Identidade.IdentidadeDispositivo, idValvulas[index], new ComandoSaidaTransistor(novoStatus ? 100 : 0))).WithSync();
                    if (comando == AvisosSaidaTransistor.Ok)
                    {
                        // The shown state flips only after the transistor output replies Ok.
                        StatusDasSessoes[index].Status = !StatusDasSessoes[index].Status;
                    }
                }
                else if (IdControladorPulv.Valor == 1)
                {
                    var comando = await Bus.Send(new AlterarComandoSaidaPonteH(DispositivoControlando.Identidade.IdentidadeDispositivo, idValvulas[index], new ComandoSaidaPonteH(100, novoStatus, !novoStatus))).WithSync();
                    if (comando == AvisosSaidaPonteH.Ok)
                    {
                        StatusDasSessoes[index].Status = !StatusDasSessoes[index].Status;
                    }
                    else
                    {
                        // On an H-bridge failure the section is shown as open rather than keeping
                        // its previous state.
                        StatusDasSessoes[index].Status = true;
                    }
                }
                // Outside manual mode the flow target is resent, because the open width may have
                // changed when RetornoCalibrado is not true.
                if (SetDoseManualEnabled) return;

                _ = await CalcularLitrosControladorFluxo().WithSync();
            }
        }

        /// <summary>
        /// Computes the target flow from dose, simulated speed and width and sends it to the flow
        /// controller. It returns Erro_ControlNaoInstanciado without sending in manual mode, when
        /// stopped without inicializar, or when no device is loaded.
        /// </summary>
        private async Task<AvisosControladorFluxoIncremental> CalcularLitrosControladorFluxo(bool inicializar = false)
        {
            if (SetDoseManualEnabled || (!Status && !inicializar)) return AvisosControladorFluxoIncremental.Erro_ControlNaoInstanciado;
            // Converts the simulated speed by 1000 / 3600, so 18 becomes 5.
            float velocidadeMs = (VelocidadeSimulada * 1000) / 3600;
            if (DispositivoControlando == null)
            {
                return AvisosControladorFluxoIncremental.Erro_ControlNaoInstanciado;
            }
            float largura = LarguraDaAplicacao;
            if (DispositivoControlando.Parametros.RetornoCalibrado != true)
                largura = (float)StatusDasSessoes.Where(x => x.Status).Sum(y => y.Largura.Value);
            // Dose 100, speed 18 (5 after conversion) and width 12 give 100 * 5 * 60 / 10000 * 12
            // = 36, and the next line rounds to two decimals.
            LitrosPorMinutoTeorico = (DoseTeoricaLt * velocidadeMs * 60 / 10000) * largura;
            LitrosPorMinutoTeorico = (float)Math.Round(LitrosPorMinutoTeorico, 2);
            // A target of zero or less, for example with no open section, sends the parameterless
            // command instead of a flow value.
            var comandoControladorFluxoIncremental = LitrosPorMinutoTeorico > 0 ? new ComandoControladorFluxoIncremental(LitrosPorMinutoTeorico) : new ComandoControladorFluxoIncremental();
            var aviso = await Bus.Send(new AlterarComandoControladorFluxoIncremental(DispositivoControlando.Identidade.IdentidadeDispositivo, idControladorFluxoIncremental, comandoControladorFluxoIncremental), CancellationToken.None).WithSync();
            Debug.WriteLine($"{aviso.ToString()} Valor Litros: {LitrosPorMinutoTeorico}");
            return aviso;
        }



        /// <summary>
        /// Sends a manual flow target and returns the controller's reply. The argument is used as
        /// the flow value only when it is a boxed float; any other type, or null, yields 0 and the
        /// parameterless command.
        /// </summary>
        private async Task<AvisosControladorFluxoIncremental> FuncaoAlterarPotenciaManual(object porcentagem)
        {
            if (DispositivoControlando == null)
            {
                return AvisosControladorFluxoIncremental.Erro_ControlNaoInstanciado;
            }

            float teoricoLitros = (porcentagem is float value ? value : 0);
            var comandoControladorFluxoIncremental = teoricoLitros > 0 ? new ComandoControladorFluxoIncremental(teoricoLitros) : new ComandoControladorFluxoIncremental();
            return await Bus.Send(new AlterarComandoControladorFluxoIncremental(DispositivoControlando.Identidade.IdentidadeDispositivo, idControladorFluxoIncremental, comandoControladorFluxoIncremental)).WithSync();
        }
        #endregion

        /// <summary>
        /// Any change of theoretical dose re-enables the command that applies it.
        /// </summary>
        private void OnDoseTeoricaLtChanged() => SetDoseEnabled = true;
    }
}
