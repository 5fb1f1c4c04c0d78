/*
 * Edits the two advanced operator flags and hands a result back to the screen that pushed it.
 * OnRunStarting binds the received object and keeps a copy of its flags. Voltar pops with the
 * edited object, Cancelar pops with the copy, and Definir only fires the save popup, leaving it to
 * that popup's handler to act next.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Solribex.Maquina.Controladores.ModeloAplicacao.Pulverizacao.Utils;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Pulverizacao
{
    public class ModeloApresentacaoConfiguracaoDoOperadorAvancado : PresentationModelBase<OperadorAvancado, OperadorAvancado>
    {
        private readonly NavigationController navigationController;
        /// <summary>
        /// Holds the flags as they were at start; Cancelar returns this object.
        /// </summary>
        private OperadorAvancado operadorAvancadoOriginal;
        private OperadorAvancado operadorAvancado;
        private ICommand comandoDefinir;
        private ICommand comandoVoltar;
        private ICommand comandoCancelar;
        private ICommand showPopupSalvar;
        public ModeloApresentacaoConfiguracaoDoOperadorAvancado(NavigationController navigationController)
        {
            this.ComandoDefinir = new SynchronizedCommand(Definir);
            this.ComandoVoltar = new SynchronizedCommand(Voltar);
            this.ComandoCancelar = new SynchronizedCommand(Cancelar);
            this.navigationController = navigationController;
        }

        public OperadorAvancado OperadorAvancado
        {
            get => operadorAvancado;
            set
            {
                if (Equals(operadorAvancado, value))
                    return;
                operadorAvancado = value;
                OnPropertyChanged();
            }
        }

        public ICommand ComandoDefinir
        {
            get => comandoDefinir;
            set
            {
                if (Equals(comandoDefinir, value))
                    return;
                comandoDefinir = value;
                OnPropertyChanged();
            }
        }

        public ICommand ComandoVoltar
        {
            get => comandoVoltar;
            set
            {
                if (Equals(comandoVoltar, value))
                    return;
                comandoVoltar = value;
                OnPropertyChanged();
            }
        }

        public ICommand ComandoCancelar
        {
            get => comandoCancelar;
            set
            {
                if (Equals(comandoCancelar, value)) return;
                comandoCancelar = value;
                OnPropertyChanged();
            }
        }

        public ICommand ShowPopupSalvar
        {
            get => showPopupSalvar;
            set
            {
                if (Equals(showPopupSalvar, value))
                    return;
                showPopupSalvar = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The input is bound directly and edited in place, so the snapshot is built as a new
        /// object from its two flags. The input must not be null.
        /// </summary>
        protected override Task OnRunStarting(OperadorAvancado input)
        {
            operadorAvancadoOriginal = new OperadorAvancado()
            {
                InverterValvula = input.InverterValvula,
                RetornoCalibrado = input.RetornoCalibrado
            };
            OperadorAvancado = input;
            return Task.CompletedTask;
        }

        private void Definir()
        {
            ShowPopupSalvar?.Execute(null);
        }
        /// <summary>
        /// The pushing screen receives this object from PushAsync and copies its flags into the
        /// device parameters.
        /// </summary>
        private Task<bool> Voltar()
        {
            return
                navigationController.PopAsync(this, OperadorAvancado);
        }
        private Task<bool> Cancelar()
        {
            return
                navigationController.PopAsync(this, operadorAvancadoOriginal);
        }

    }
}
