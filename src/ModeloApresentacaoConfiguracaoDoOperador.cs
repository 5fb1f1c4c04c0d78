/*
 * Loads, edits and saves operator settings for a spraying controlling device: the product name,
 * the tank-level alarm percentage and the configuration of an incremental flow controller.
 * OnRunStarting copies the inherited device parameters into bindable properties.
 * ObterControladorFluxoIncremental then queries the bus for the flow controller and records the
 * identity that saving later targets. Each loaded value is also kept in an ...Original field,
 * which FuncaoRestaurar copies back and FuncaoConfiguracaoSalvar refreshes after success. After
 * awaits marked NoSync, the code switches to the stored synchronization context before bound
 * properties change or popups fire.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloPulverizacao.DispositivosControlando;
using Solribex.Maquina.Controladores.ModeloAplicacao.Pulverizacao.Utils;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloFrequencia.ControladoresFluxoIncremental;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloFrequencia.ControladoresFluxoIncremental.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;
using Solribex.Threading;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Pulverizacao
{
    public class ModeloApresentacaoConfiguracaoDoOperador
        : ModeloApresentacaoConfiguracaoDispositivoControlando
    {
        /// <summary>
        /// The three commands wrap the private handlers. The popup commands are left null here and
        /// must be assigned from outside; until then the handlers skip the popups through their
        /// null-conditional calls.
        /// </summary>
        public ModeloApresentacaoConfiguracaoDoOperador(
            Bus bus,
            MessageDialog messageDialog,
            NavigationController navigationController,
            Factory<PresenterBase<ModeloApresentacaoConfiguracaoDoOperadorAvancado, OperadorAvancado, OperadorAvancado>>
                configuracaoOperadorAvancado,
            SynchronizationContext synchronizationContext)
            : base(bus, messageDialog, navigationController)
        {
            ComandoSalvar = new SynchronizedCommand(FuncaoConfiguracaoSalvar);
            ComandoRestaurar = new SynchronizedCommand(FuncaoRestaurar);
            ComandoAvancado = new SynchronizedCommand(AbrirTelaAvancado);
            this.synchronizationContext = synchronizationContext;
            this.configuracaoOperadorAvancado = configuracaoOperadorAvancado;
        }

        public ICommand ComandoRestaurar
        {
            get => comandoRestaurar;
            set
            {
                if (Equals(comandoRestaurar, value))
                {
                    return;
                }

                comandoRestaurar = value;
                OnPropertyChanged();
            }
        }

        public ICommand ShowPopupConfigSalvar
        {
            get => showPopupConfigSalvar;
            set
            {
                if (Equals(showPopupConfigSalvar, value))
                {
                    return;
                }

                showPopupConfigSalvar = value;
                OnPropertyChanged();
            }
        }

        public ICommand ShowPopupSemComunicacao
        {
            get => showPopupSemComunicacao;
            set
            {
                if (Equals(showPopupSemComunicacao, value))
                {
                    return;
                }

                showPopupSemComunicacao = value;
                OnPropertyChanged();
            }
        }

        public ICommand ComandoAvancado
        {
            get => comandoAvancado;
            set
            {
                if (Equals(comandoAvancado, value))
                {
                    return;
                }

                comandoAvancado = value;
                OnPropertyChanged();
            }
        }

        public string NomeDoProduto
        {
            get => nomeDoProduto;
            set
            {
                if (string.Equals(nomeDoProduto, value, StringComparison.Ordinal))
                {
                    return;
                }

                nomeDoProduto = value;
                OnPropertyChanged();
            }
        }


        public float? PorcentagemNivelDoTanqueAlarme
        {
            get => porcentagemNivelDoTanqueAlarme;
            set
            {
                if (Nullable.Equals(porcentagemNivelDoTanqueAlarme, value))
                {
                    return;
                }

                porcentagemNivelDoTanqueAlarme = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set to true only after a flow controller configuration has been loaded, and reset to
        /// false at the start of each run.
        /// </summary>
        public bool ConectadoEletronica
        {
            get => conectadoEletronica;

            private set
            {
                if (conectadoEletronica == value)
                {
                    return;
                }

                conectadoEletronica = value;
                OnPropertyChanged();
            }
        }

        public ConfiguracaoControladorFluxoIncremental ConfiguracaoControladorFluxoIncremental
        {
            get => configuracaoControladorFluxoIncremental;

            private set
            {
                if (Equals(configuracaoControladorFluxoIncremental, value))
                {
                    return;
                }

                configuracaoControladorFluxoIncremental = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Resets the flow configuration and the connection flag before loading, so a failed or
        /// skipped load leaves an empty configuration and a disconnected state. Only controller ids
        /// 1 and 2 load device parameters and query the flow controller; id 3, any other id and a
        /// null id load nothing beyond the base class.
        /// </summary>
        protected override async Task OnRunStarting(IdentidadeTipoControlador input)
        {
            await base.OnRunStarting(input);
            ConfiguracaoControladorFluxoIncremental = new ConfiguracaoControladorFluxoIncremental();
            ConectadoEletronica = false;
            if (IdControladorPulv is not null)
            {
                switch (IdControladorPulv.Valor)
                {
                    case 1:
                    case 2:
                        // A null parameter value leaves both the bound property and its original
                        // untouched, so Restaurar later returns to whatever they already held.
                        if (DispositivoControlando?.Parametros.NomeDoProduto is not null)
                        {
                            this.nomeDoProdutoOriginal = NomeDoProduto = DispositivoControlando.Parametros.NomeDoProduto;
                        }

                        if (DispositivoControlando?.Parametros.PorcentagemErroDesligamentoValvula is not null)
                        {
                            // The alarm percentage is read from
                            // PorcentagemErroDesligamentoValvula, and FuncaoConfiguracaoSalvar
                            // writes it back to that same parameter.
                            this.PorcentagemNivelDoTanqueAlarme
                                = porcentagemNivelDoTanqueAlarmeOriginal
                                    = DispositivoControlando.Parametros
                                        .PorcentagemErroDesligamentoValvula;
                        }

                        await ObterControladorFluxoIncremental();
                        break;
                    case 3:
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Shows an error and stops when the device or its identity is missing. Without a usable
        /// component identity (null, or microcontroller id 0) it polls for all flow controllers of
        /// the device; otherwise it asks once for the controller matching ComponenteTeorico1's
        /// identity.
        /// </summary>
        private async Task ObterControladorFluxoIncremental()
        {
            if (DispositivoControlando is null || DispositivoControlando.Identidade.IdentidadeDispositivo is null)
            {
                await MessageDialog.ShowAsync("Dispositivo de control no encontrado");
                return;
            }

            int tentativas = 0;
            if (DispositivoControlando.ComponenteTeorico1.IdentidadeComponente is null ||
                DispositivoControlando.ComponenteTeorico1.IdentidadeComponente.IdentidadeMicrocontrolador.Valor == 0)
            {
                // Each empty or failed answer waits one second. tentativas is compared before it
                // is incremented, so checks with 0 to 3 pass and the fifth failure (4 > 3) shows
                // the no-communication popup: five queries and about five seconds of waiting.
                while (true)
                {
                    var consultaControladoresFluxoIncremental =
                        await Bus.Send(new ObterTodosControladoresFluxoIncremental(
                            DispositivoControlando.Identidade.IdentidadeDispositivo, null)).NoSync();


                    if (!consultaControladoresFluxoIncremental.TryGetValue(out ControladorFluxoIncremental[] controladorFluxo,
                            out _) || controladorFluxo.Length < 1)
                    {
                        await Task.Delay(1000).NoSync();
                        if (tentativas++ > 3)
                        {
                            await ContextSwitcher.SwitchTo(this.synchronizationContext);
                            ShowPopupSemComunicacao?.Execute(null);
                            return;
                        }

                        continue;
                    }

                    // Several controllers may answer, and sorting by identity value picks the
                    // lowest; for example, identities 7 and 3 yield the controller with 3.
                    controladorFluxo = controladorFluxo.OrderBy(
                        x => x.Identidade.Valor).ToArray();

                    await ContextSwitcher.SwitchTo(this.synchronizationContext);
                    // The displayed configuration and the original come from separate Clone()
                    // calls instead of sharing one object, so the snapshot FuncaoRestaurar uses is
                    // not the one bound to the screen.
                    ConfiguracaoControladorFluxoIncremental = controladorFluxo[0].Configuracao.Clone();
                    this.configuracaoControladorFluxoIncrementalOriginal =
                        controladorFluxo[0].Configuracao.Clone();
                    // FuncaoConfiguracaoSalvar targets this identity, and it refuses to save while
                    // the identity is null.
                    this.identidadeControladorFluxoIncremental = controladorFluxo[0].Identidade;
                    ConectadoEletronica = true;
                    return;
                }
            }

            // This is a single query with no retry; a failed answer goes straight to the
            // no-communication popup.
            var consultaControladorFluxoIncremental =
                await Bus.Send(new ObterControladorFluxoIncremental(
                    DispositivoControlando.Identidade.IdentidadeDispositivo,
                    DispositivoControlando.ComponenteTeorico1.IdentidadeComponente, false, false)).NoSync();

            if (consultaControladorFluxoIncremental.TryGetValue(out ControladorFluxoIncremental controladorFluxoIncremental,
                    out _))
            {
                await ContextSwitcher.SwitchTo(this.synchronizationContext);
                ConfiguracaoControladorFluxoIncremental = controladorFluxoIncremental.Configuracao.Clone();
                this.configuracaoControladorFluxoIncrementalOriginal = controladorFluxoIncremental.Configuracao.Clone();
                this.identidadeControladorFluxoIncremental = controladorFluxoIncremental.Identidade;
                ConectadoEletronica = true;
            }
            else
            {
                await ContextSwitcher.SwitchTo(this.synchronizationContext);
                ShowPopupSemComunicacao?.Execute(null);
            }
        }

        /// <summary>
        /// Requires the device, its identity, a loaded flow controller identity and a
        /// configuration. If any of them is missing, an error is shown and nothing is sent.
        /// </summary>
        private async Task FuncaoConfiguracaoSalvar()
        {
            if (DispositivoControlando == null || DispositivoControlando.Identidade.IdentidadeDispositivo == null ||
                identidadeControladorFluxoIncremental == null || ConfiguracaoControladorFluxoIncremental == null)
            {
                await MessageDialog.ShowAsync("No se pudieron guardar los datos");
                return;
            }

            DispositivoControlando.Parametros.NomeDoProduto = NomeDoProduto;
            DispositivoControlando.Parametros.PorcentagemErroDesligamentoValvula = PorcentagemNivelDoTanqueAlarme;
            // The flow controller's minimum set point is also copied into the device's
            // VazaoMinima, so the device parameters carry the value shown in the flow
            // configuration.
            DispositivoControlando.Parametros.VazaoMinima = ConfiguracaoControladorFluxoIncremental.LpmSetPointMin;
            // The whole DispositivoControlando is passed here, so InverterValvula and
            // RetornoCalibrado changed on the advanced screen are stored by this call as well.
            var consulta = await RepositorioDispositivoControlandoPulverizacao.Alterar(Bus,
                DispositivoControlando.Identidade.IdentidadeDispositivo, DispositivoControlando);

            // The name and percentage originals move only when the device update returns Ok. The
            // flow controller configuration below is still sent even when it did not.
            if (consulta is AvisosDispositivoControlando.Ok)
            {
                nomeDoProdutoOriginal = DispositivoControlando.Parametros.NomeDoProduto;
                porcentagemNivelDoTanqueAlarmeOriginal = DispositivoControlando.Parametros.PorcentagemErroDesligamentoValvula;
            }

            var avisosControladorFluxoIncremental =
                await Bus.Send(new ConfigurarControladorFluxoIncremental(
                    DispositivoControlando.Identidade.IdentidadeDispositivo, this.identidadeControladorFluxoIncremental,
                    ConfiguracaoControladorFluxoIncremental));

            // The configuration original and the success popup need both results to be Ok. If
            // either fails, no popup appears and Restaurar still returns to the last configuration
            // saved with both results Ok.
            if (avisosControladorFluxoIncremental is AvisosControladorFluxoIncremental.Ok &&
                consulta is AvisosDispositivoControlando.Ok)
            {
                configuracaoControladorFluxoIncrementalOriginal = ConfiguracaoControladorFluxoIncremental.Clone();
                await ContextSwitcher.SwitchTo(this.synchronizationContext);
                ShowPopupConfigSalvar?.Execute(null);
            }
        }

        /// <summary>
        /// Returns the three edited values to their last loaded or saved state. The configuration
        /// is restored only once a flow controller has been loaded, and it receives a fresh Clone()
        /// so the original stays apart from the bound object.
        /// </summary>
        private void FuncaoRestaurar()
        {
            NomeDoProduto = nomeDoProdutoOriginal;
            PorcentagemNivelDoTanqueAlarme = porcentagemNivelDoTanqueAlarmeOriginal;

            if (configuracaoControladorFluxoIncrementalOriginal is not null)
            {
                ConfiguracaoControladorFluxoIncremental = configuracaoControladorFluxoIncrementalOriginal.Clone();
            }
        }
        /// <summary>
        /// Opens the advanced screen with the two flags, treating null as false, and writes back
        /// the returned values; a null result keeps the current parameters. The flags are only
        /// stored by a later FuncaoConfiguracaoSalvar.
        /// </summary>
        private async Task AbrirTelaAvancado()
        {
            if (DispositivoControlando is null)
            {
                return;
            }

            var resultadoConfiguracaoAvancada = await NavigationController.PushAsync(configuracaoOperadorAvancado.Create(),
                new OperadorAvancado
                {
                    InverterValvula = this.DispositivoControlando.Parametros.InverterValvula ?? false,
                    RetornoCalibrado = this.DispositivoControlando.Parametros.RetornoCalibrado ?? false
                });

            DispositivoControlando.Parametros.InverterValvula = resultadoConfiguracaoAvancada?.InverterValvula ?? DispositivoControlando.Parametros.InverterValvula;
            DispositivoControlando.Parametros.RetornoCalibrado = resultadoConfiguracaoAvancada?.RetornoCalibrado ?? DispositivoControlando.Parametros.RetornoCalibrado;
        }

        private readonly SynchronizationContext synchronizationContext;
        private IdentidadeComponente identidadeControladorFluxoIncremental;

        private string nomeDoProdutoOriginal;

        private float? porcentagemNivelDoTanqueAlarmeOriginal;
        private ICommand comandoRestaurar;

        private ICommand showPopupConfigSalvar;

        private ICommand showPopupSemComunicacao;

        private ConfiguracaoControladorFluxoIncremental
            configuracaoControladorFluxoIncremental;

        /// <summary>
        /// Stays null until a flow controller is loaded, which is what FuncaoRestaurar checks
        /// before restoring the configuration.
        /// </summary>
        private ConfiguracaoControladorFluxoIncremental configuracaoControladorFluxoIncrementalOriginal;
        private ICommand comandoAvancado;
        private string nomeDoProduto;
        private float? porcentagemNivelDoTanqueAlarme;
        private bool conectadoEletronica;
        /// <summary>
        /// Creates a new advanced presenter each time AbrirTelaAvancado runs.
        /// </summary>
        private readonly Factory<PresenterBase<ModeloApresentacaoConfiguracaoDoOperadorAvancado, OperadorAvancado, OperadorAvancado>> configuracaoOperadorAvancado;


    }
}
