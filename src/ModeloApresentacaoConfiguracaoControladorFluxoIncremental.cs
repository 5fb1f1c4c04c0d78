/*
 * Backs a screen that reads, edits, saves and reverts the settings of an incremental flow
 * controller on the controlled device. OnRunStarting loads the settings through
 * ObterFluxoIncremental for controller types 1 and 2, and the refresh command calls the same
 * method. Each read keeps two separate clones: one bound to the view for editing and one kept as
 * the baseline that restore copies back. Saving needs the component identity found by a prior
 * read, and a successful save moves the baseline to the saved values. After awaiting the bus, the
 * methods switch to synchronizationContext before setting bound properties.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloFrequencia.ControladoresFluxoIncremental;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloFrequencia.ControladoresFluxoIncremental.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados;
using Solribex.Presentation.View;
using Solribex.Threading;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Pulverizacao {

    public class ModeloApresentacaoConfiguracaoControladorFluxoIncremental : ModeloApresentacaoConfiguracaoDispositivoControlando
    {
		/// <summary>
		/// Context the methods return to after awaiting the bus, before they set bound properties
		/// or raise the save popup.
		/// </summary>
		private readonly SynchronizationContext synchronizationContext;
		/// <summary>
		/// Component identity found by the last successful read; saving does nothing while it is
		/// null.
		/// </summary>
		private IdentidadeComponente idComponenteFluxoIncremental;
		/// <summary>
		/// Baseline that restore copies back; set by each read and replaced by a clone of the
		/// current settings after a successful save.
		/// </summary>
		private ConfiguracaoControladorFluxoIncremental configuracaoControladorFluxoIncrementalOriginal;

		public ModeloApresentacaoConfiguracaoControladorFluxoIncremental(Bus bus,
			MessageDialog messageDialog,
			NavigationController navigationController,
			SynchronizationContext synchronizationContext) : base(bus, messageDialog, navigationController)
		{
			this.synchronizationContext = synchronizationContext;

			// The calibrate command saves the edited settings, restore reverts them to the
			// baseline, and refresh re-reads them from the device.
			ComandoCalibrarFluxo = new SynchronizedCommand(FuncaoSalvarDadosCalibrados,
				SynchronizationBehavior.TaskContinuation, true);
			ComandoRestaurar = new SynchronizedCommand(FuncaoRestaurarParametros,
				SynchronizationBehavior.TaskContinuation, true);
			ComandoAtualizar = new SynchronizedCommand(ObterFluxoIncremental,
				SynchronizationBehavior.TaskContinuation, true);
		}


		#region Propriedades

	
		/// <summary>
		/// Set from outside; each call site uses ?. so a null command just skips the popup.
		/// </summary>
		public ICommand ShowPopupSemComunicacao
		{
			get => showPopupSemComunicacao;
			set
			{
				if (Equals(showPopupSemComunicacao, value)) return;
				showPopupSemComunicacao = value;
				OnPropertyChanged();
			}
		}
		private ICommand showPopupSemComunicacao;

		public ICommand ShowPopupRestaurar
		{
			get => showPopupRestaurar;
			set
			{
				if (Equals(showPopupRestaurar, value)) return;
				showPopupRestaurar = value;
				OnPropertyChanged();
			}
		}
		private ICommand showPopupRestaurar;

		public ICommand ComandoCalibrarFluxo
		{
			get => comandoCalibrarFluxo;
			set
			{
				if (Equals(comandoCalibrarFluxo, value)) return;
				comandoCalibrarFluxo = value;
				OnPropertyChanged();
			}
		}
		private ICommand comandoCalibrarFluxo;


		public ICommand ComandoRestaurar
		{
			get => comandoRestaurar;
			set
			{
				if (Equals(comandoRestaurar, value)) return;
				comandoRestaurar = value;
				OnPropertyChanged();
			}
		}
		private ICommand comandoRestaurar;

		public ICommand ComandoAtualizar
		{
			get => comandoAtualizar;
			set
			{
				if (Equals(comandoAtualizar, value)) return;
				comandoAtualizar = value;
				OnPropertyChanged();
			}
		}
		private ICommand comandoAtualizar;


		/// <summary>
		/// True after a successful read and set to false when the retry loop gives up; the other
		/// failure paths leave it unchanged.
		/// </summary>
		public bool DesabilitadoSemComunicao
		{
			get => desabilitadoSemComunicao;
			private set
			{
				if (desabilitadoSemComunicao == value)
					return;
				desabilitadoSemComunicao = value;
				OnPropertyChanged();
			}
		}

		private bool desabilitadoSemComunicao;

	
		public ConfiguracaoControladorFluxoIncremental ConfiguracaoControladorFluxoIncremental
		{
			get => configuracaoControladorFluxoIncremental;
			private set
			{
				if (Equals(configuracaoControladorFluxoIncremental, value))
					return;
				configuracaoControladorFluxoIncremental = value;
				OnPropertyChanged();
			}
		}
		/// <summary>
		/// Starts as an empty instance so bindings have an object before the first read.
		/// </summary>
		private ConfiguracaoControladorFluxoIncremental configuracaoControladorFluxoIncremental = new ConfiguracaoControladorFluxoIncremental();

		#endregion
		
		private async Task ObterFluxoIncremental()
		{
			if (DispositivoControlando == null ||
				DispositivoControlando.Identidade.IdentidadeDispositivo == null)
			{
				ShowPopupSemComunicacao?.Execute(null);
				return;
			}
			// A missing component identity or a microcontroller id of 0 means no specific
			// component is known, so every controller on the device is queried and the one with
			// the lowest identity value is used.
			if (DispositivoControlando.ComponenteTeorico1.IdentidadeComponente == null ||
				DispositivoControlando.ComponenteTeorico1.IdentidadeComponente.IdentidadeMicrocontrolador.Valor == 0)
			{
				var tentativas = 0;
				while (true)
				{
					var consultaControladoresFluxoIncremental = await Bus.Send(new ObterTodosControladoresFluxoIncremental(
						DispositivoControlando.Identidade.IdentidadeDispositivo, null));

					if (!consultaControladoresFluxoIncremental.TryGetValue(out var controladorFluxoInc, out _) ||
						controladorFluxoInc.Length < 1)
					{
						await Task.Delay(1000);
						// Post-increment check: failures see tentativas 0, 1, 2 and 3 and retry,
						// while the fifth failure sees 4 and stops, so there are at most five
						// queries with a one-second wait after each failure.
						if (tentativas++ > 3)
						{
							await synchronizationContext.SwitchTo();
							DesabilitadoSemComunicao = false;
							ShowPopupSemComunicacao?.Execute(null);
							return;
						}
						continue;
					}
					controladorFluxoInc = controladorFluxoInc.OrderBy(x => x.Identidade.Valor).ToArray();
					await synchronizationContext.SwitchTo();

					idComponenteFluxoIncremental = controladorFluxoInc[0].Identidade;

					// Two separate clones keep edits to the bound settings from changing the
					// baseline.
					ConfiguracaoControladorFluxoIncremental = controladorFluxoInc[0].Configuracao.Clone();
					configuracaoControladorFluxoIncrementalOriginal = controladorFluxoInc[0].Configuracao.Clone();

					DesabilitadoSemComunicao = true;

					break;
				}
			}
			else
			{
				// The device's known component is asked for directly; a failed reply shows the
				// popup without changing the current settings.
				if (!(await Bus.Send(new ObterControladorFluxoIncremental(
					DispositivoControlando.Identidade.IdentidadeDispositivo,
					DispositivoControlando.ComponenteTeorico1.IdentidadeComponente, false, false)))
					.TryGetValue(out var controladorFluxoInc, out _))
				{
					ShowPopupSemComunicacao?.Execute(null);
					return;
				}
                
				await synchronizationContext.SwitchTo();

				idComponenteFluxoIncremental = controladorFluxoInc.Identidade;
				ConfiguracaoControladorFluxoIncremental = controladorFluxoInc.Configuracao.Clone();
				configuracaoControladorFluxoIncrementalOriginal = controladorFluxoInc.Configuracao.Clone();
				DesabilitadoSemComunicao = true;
			}
		}


		protected override async Task OnRunStarting(IdentidadeTipoControlador input)
		{
			await base.OnRunStarting(input);

			if (IdControladorPulv != null)
			{
				// Only types 1 and 2 load settings here; 0, 3 and any other value leave the
				// current settings as they are.
				switch (IdControladorPulv.Valor)
				{
					case 0:
						break;
					case 1:
					case 2:
						await ObterFluxoIncremental();	
						break;
					case 3:
						break;
				}
			}
		}

		private async Task FuncaoSalvarDadosCalibrados()
		{
			// Returns silently when no read has found a component, so a save needs a successful
			// read first.
			if (DispositivoControlando == null ||
				idComponenteFluxoIncremental == null||
				DispositivoControlando.Identidade.IdentidadeDispositivo == null)
			{
				return;
			}

			var avisosControladorFluxoIncremental = await Bus.Send(new ConfigurarControladorFluxoIncremental(
				DispositivoControlando.Identidade.IdentidadeDispositivo,
				idComponenteFluxoIncremental, ConfiguracaoControladorFluxoIncremental));

			// On any other reply the baseline stays, so restore still goes back to the last read
			// or saved values.
			if (avisosControladorFluxoIncremental == AvisosControladorFluxoIncremental.Sucesso)
			{
				configuracaoControladorFluxoIncrementalOriginal = ConfiguracaoControladorFluxoIncremental.Clone();
				await synchronizationContext.SwitchTo();
				ShowPopupSalvar?.Execute(null);
			}
		}

		private Task FuncaoRestaurarParametros()
		{
			// The settings are compared with != on the object, so a restore runs unless nothing was
			// ever read or both fields hold the same instance.
			if(configuracaoControladorFluxoIncrementalOriginal != null && configuracaoControladorFluxoIncrementalOriginal != ConfiguracaoControladorFluxoIncremental)
			{
				// A fresh clone, so later edits leave the baseline intact and a second restore
				// still works.
				ConfiguracaoControladorFluxoIncremental = configuracaoControladorFluxoIncrementalOriginal.Clone();
            }
			return Task.CompletedTask;
		}

	}
}
