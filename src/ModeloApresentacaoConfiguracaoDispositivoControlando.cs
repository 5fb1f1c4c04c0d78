/*
 * Loads and saves the spraying setup of the current device for one controller type, for a settings
 * screen. When the run starts with a controller identity, OnRunStarting asks the bus for the open
 * device session and loads the setup for that device and controller. If no setup exists, it first
 * makes sure the device's applying record exists, then creates the setup with default values. The
 * result is exposed through DispositivoControlando, which the save command writes back through the
 * repository before running whatever command is assigned to ShowPopupSalvar.
 */
namespace Solribex.Maquina.Controladores.ModeloAplicacao.Pulverizacao;

using System.Threading.Tasks;
using System.Windows.Input;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloPulverizacao.DispositivosAplicando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloPulverizacao.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloPulverizacao.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloPulverizacao.TiposControlador;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

public abstract class ModeloApresentacaoConfiguracaoDispositivoControlando
    : PresentationModelBase<IdentidadeTipoControlador, Void>
{
    private ICommand? comandoVoltar;
    private ICommand? comandoSalvar;
    /// <summary>
    /// No constructor assigns this, so it stays null until set from outside, and a successful save
    /// then gives no feedback.
    /// </summary>
    private ICommand? showPopupSalvar;
    /// <summary>
    /// Stays null until OnRunStarting loads or creates a setup, and FuncaoSalvar relies on that to
    /// skip saving.
    /// </summary>
    private DispositivoControlando<ParametroTipoAplicacaoPulverizacao>? dispositivoControlando;
    private IdentidadeTipoControlador? idControladorPulv;

    protected ModeloApresentacaoConfiguracaoDispositivoControlando(
        Bus bus,
        MessageDialog messageDialog,
        NavigationController navigationController
    )
    {
        Bus = bus;
        MessageDialog = messageDialog;
        NavigationController = navigationController;
        // Closes this page by popping it from the navigation controller passed in.
        ComandoVoltar = new SynchronizedCommand(
            async () =>
            {
                await navigationController.PopAsync(this).WithSync();
            },
            SynchronizationBehavior.Default,
            true
        );
        // The method group binds to the virtual FuncaoSalvar, so an override in a subclass is what
        // this command runs.
        ComandoSalvar = new SynchronizedCommand(
            FuncaoSalvar,
            SynchronizationBehavior.Default,
            true
        );
    }

    public ICommand? ComandoVoltar
    {
        get => comandoVoltar;
        set
        {
            // Reassigning the same command raises no change notification.
            if (Equals(comandoVoltar, value))
            {
                return;
            }

            comandoVoltar = value;
            OnPropertyChanged(nameof(ComandoVoltar));
        }
    }

    public ICommand? ComandoSalvar
    {
        get => comandoSalvar;
        set
        {
            if (Equals(comandoSalvar, value))
            {
                return;
            }

            comandoSalvar = value;
            OnPropertyChanged(nameof(ComandoSalvar));
        }
    }

    public ICommand? ShowPopupSalvar
    {
        get => showPopupSalvar;
        set
        {
            if (Equals(showPopupSalvar, value))
            {
                return;
            }

            showPopupSalvar = value;
            OnPropertyChanged(nameof(ShowPopupSalvar));
        }
    }

    public NavigationController NavigationController { get; }

    public DispositivoControlando<ParametroTipoAplicacaoPulverizacao>? DispositivoControlando
    {
        get => dispositivoControlando;
        // Only OnRunStarting sets this, through the private setter.
        private set
        {
            if (dispositivoControlando == value)
            {
                return;
            }

            dispositivoControlando = value;
            OnPropertyChanged(nameof(DispositivoControlando));
        }
    }

    protected Bus Bus { get; }
    protected MessageDialog MessageDialog { get; }

    protected IdentidadeTipoControlador? IdControladorPulv
    {
        get => idControladorPulv;
        private set
        {
            if (idControladorPulv == value)
            {
                return;
            }

            idControladorPulv = value;
            OnPropertyChanged(nameof(IdControladorPulv));
        }
    }

    /// <summary>
    /// With a null input nothing is loaded and no dialog is shown, so the setup keeps its previous
    /// value.
    /// </summary>
    protected override async Task OnRunStarting(IdentidadeTipoControlador? input)
    {
        IdControladorPulv = input;
        if (IdControladorPulv != null)
        {
            // The device identity comes from the open session, not from the input.
            var respostaSessaoDispositivo = await Bus.Send<
                Result<SessaoDoDispositivo, AvisosSessaoDoDispositivo>
            >(new ObterSessaoDoDispositivo()).WithSync();
            if (respostaSessaoDispositivo.TryGetValue(out var sessaoDispositivo, out var aviso))
            {
                // This pairs the session's device with the requested controller type, though only
                // its device part is read below.
                var idControlando = new IdentidadeDispositivoControlando(
                    sessaoDispositivo.Identidade.IdentidadeDispositivo,
                    IdControladorPulv
                );
                // The same device identity is passed for both device arguments here and in the two
                // calls that follow.
                var respostaControlando = await RepositorioDispositivoControlandoPulverizacao
                    .Obter(
                        Bus,
                        idControlando.IdentidadeDispositivo,
                        idControlando.IdentidadeDispositivo,
                        (IdentidadeTipoControladorPulverizacao)IdControladorPulv.Valor
                    )
                    .WithSync();

                // Any failed result counts as a missing setup and leads to creating one, and its
                // warning is discarded.
                if (!respostaControlando.TryGetValue(out var controlando, out _))
                {
                    var respostaAplicando =
                        await RepositorioDispositivoAplicandoPulverizacao.ObterOuInicializar(
                                Bus,
                                idControlando.IdentidadeDispositivo,
                                idControlando.IdentidadeDispositivo
                            )
                            .WithSync();
                    // If the applying record cannot be obtained or created, the method returns
                    // without a message and the setup stays unset, so saving does nothing.
                    if (!respostaAplicando.TryGetValue(out _, out _))
                    {
                        return;
                    }

                    // A new setup starts with four lengths of 3 metres each.
                    var respostaInicializado =
                        await RepositorioDispositivoControlandoPulverizacao.ObterOuInicializar(
                                Bus,
                                idControlando.IdentidadeDispositivo,
                                idControlando.IdentidadeDispositivo,
                                (IdentidadeTipoControladorPulverizacao)IdControladorPulv.Valor,
                                new[]
                                {
                                    new Metre(3d),
                                    new Metre(3d),
                                    new Metre(3d),
                                    new Metre(3d),
                                }
                            )
                            .WithSync();
                    // Reuses controlando, so both the loaded and the newly created setup reach the
                    // assignment below.
                    if (!respostaInicializado.TryGetValue(out controlando, out _))
                    {
                        return;
                    }
                }

                DispositivoControlando = controlando;
            }
            else
            {
                // A closed or unavailable session is reported as a warning showing the session
                // warning's text, and the dialog result is ignored.
                _ = await MessageDialog
                    .ShowAsync(
                        "Sessao do Dispositivo fechada",
                        aviso.ToString(),
                        EventLevel.Warning,
                        MessageDialogResult.OK
                    )
                    .WithSync();
            }
        }
    }

    /// <summary>
    /// Saves the loaded setup under its own device identity. Nothing is saved when OnRunStarting
    /// loaded no setup.
    /// </summary>
    protected virtual async Task FuncaoSalvar()
    {
        // Guards the case where loading stopped early or the input was null.
        if (DispositivoControlando == null)
        {
            return;
        }

        var resposta = await RepositorioDispositivoControlandoPulverizacao
            .Alterar(Bus, DispositivoControlando!.Identidade.IdentidadeDispositivo, DispositivoControlando)
            .WithSync();
        // Any result other than OK ends without a message to the user.
        if (resposta == AvisosDispositivoControlando.OK)
        {
            ShowPopupSalvar?.Execute(null);
        }
    }
}
