/*
 * Holds the state of a manual, transistor-driven spraying controller for a bound view. The state
 * is the command last reported by the controller, an editable command, and the manual inputs:
 * power, time and direction. AlterarComando copies those inputs into a new litre command, sends it
 * over the Bus and shows the returned warnings in an Info dialog. The other operations call
 * generic base methods typed with AvisosPulverizacaoTransistorManual. Every property setter
 * returns early when the value is unchanged, so change notifications fire only on real changes.
 */
using System;
using System.Threading.Tasks;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloPulverizacao.Alarmes;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloPulverizacao.Indicadores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloPulverizacao.Sensores;
using Solribex.Maquina.Controladores.Mensagens.Controladores;
using Solribex.Maquina.Controladores.Mensagens.Pulverizacao;
using Solribex.Maquina.Controladores.Mensagens.Pulverizacao.ControlandoPulverizacaoTransistorManual;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Presentation.View;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Pulverizacao
{
    public class ModeloAplicacaoControladorPulverizacaoTransistorManual : ModeloAplicacaoControladorPulverizacao
    {
        public ModeloAplicacaoControladorPulverizacaoTransistorManual(Bus bus,
            MessageDialog messageDialog,
            System.Threading.SynchronizationContext synchronizationContext
        )
            : base(bus, messageDialog, synchronizationContext)
        {
            // The current command starts as a default manual-transistor command, so ComandoAtual
            // and ComandoPulverizacao are never null after construction.
            ComandoAtual = new ComandoPulverizacaoTransistorManual();
            // ComandoEditavel is set from ComandoAtual.Clone() rather than from the ComandoAtual
            // reference itself.
            ComandoEditavel = ComandoAtual.Clone();
            // Placeholder built with the parameterless constructor; AlterarComando replaces it on
            // every call.
            ComandoPulverizacaoManual = new ComandoPulverizacaoLitroTransistorManual();
        }

        public ComandoPulverizacaoLitroTransistorManual ComandoPulverizacaoManual
        {
            get => comandoPulverizacaoManual;
            set
            {
                // The static object.Equals handles null on either side, so assigning null twice
                // raises only one notification.
                if (Equals(comandoPulverizacaoManual, value)) return;
                comandoPulverizacaoManual = value;
                NotificarModificacaoPropriedade();
            }
        }

        /// <summary>
        /// A new identity is built on each read from the base type's IdentidadeTipoAplicacao and
        /// the value 4.
        /// </summary>
        public override IdentidadeTipoControlador IdentidadeTipoControlador =>
            new IdentidadeTipoControlador(ModeloAplicacaoControladorPulverizacao.IdentidadeTipoAplicacao,
                4);

        /// <summary>
        /// The base class reads the command through this property, so it always returns the same
        /// object as ComandoAtual.
        /// </summary>
        public override ComandoPulverizacao ComandoPulverizacao => ComandoAtual;

        public ComandoPulverizacaoTransistorManual ComandoAtual
        {
            get => comandoPulverizacao;
            private set
            {
                if (Equals(comandoPulverizacao, value)) return;
                comandoPulverizacao = value;
                // Both names are notified because ComandoPulverizacao is a view of this field;
                // bindings on either name then refresh.
                NotificarModificacaoPropriedade(nameof(ComandoPulverizacao));
                NotificarModificacaoPropriedade(nameof(ComandoAtual));
            }
        }


        public ComandoPulverizacaoTransistorManual ComandoEditavel
        {
            get => comandoEditavel;
            set
            {
                if (Equals(comandoEditavel, value)) return;
                comandoEditavel = value;
                NotificarModificacaoPropriedade();
            }
        }

        public float? Potencia
        {
            get => potencia;
            set
            {
                // Compares through the getter with object.Equals on float?, so null equals null
                // and 50f equals 50f.
                if (Equals(Potencia, value)) return;
                potencia = value;
                NotificarModificacaoPropriedade();
            }
        }

        public ushort Tempo
        {
            get => tempo;
            set
            {
                if (tempo == value) return;
                tempo = value;
                NotificarModificacaoPropriedade();
            }
        }

        public float PulsoPorMinutos
        {
            get => pulsoPorMinutos;
            set
            {
                // Exact float comparison: a value differing only in the last bit still counts as a
                // change and notifies.
                if (pulsoPorMinutos == value) return;
                pulsoPorMinutos = value;
                NotificarModificacaoPropriedade();
            }
        }

        public bool Direita
        {
            get => direita;
            set
            {
                if (direita == value) return;
                direita = value;
                NotificarModificacaoPropriedade();
            }
        }

        public bool Esquerda
        {
            get => esquerda;
            set
            {
                if (esquerda == value) return;
                esquerda = value;
                NotificarModificacaoPropriedade();
            }
        }

        protected override async Task Inicializar()
        {
            // Initialisation runs through the base with this controller's warning, command,
            // sensor-goal, alarm-goal, indicator and sensor message types.
            await base
                .Inicializar<AvisosPulverizacaoTransistorManual, ComandoPulverizacaoTransistorManual, MetasSensorPulverizacao, MetasAlarmePulverizacao,
                    IndicadoresPulverizacao, SensoresPulverizacao>().WithSync();
        }

        protected override Task Finalizar()
        {
            return base.Finalizar<AvisosPulverizacaoTransistorManual>();
        }

        protected override Task AlterarCorteSecao()
        {
            return base.AlterarCorteSecao<AvisosPulverizacaoTransistorManual>();
        }

        protected override async Task AlterarComando()
        {
            // The controller's device identity is passed for both constructor arguments.
            var manual = new ComandoPulverizacaoLitroTransistorManual(Controlador.Identidade.IdentidadeDispositivo,
                Controlador.Identidade.IdentidadeDispositivo);
            // Assigning here raises the change notification for the new object before its fields
            // below are filled in.
            ComandoPulverizacaoManual = manual;
            // A null Potencia falls back to 100: null gives 100, while 55 gives 55.
            ComandoPulverizacaoManual.Potencia = Potencia ?? 100;
            // Direita maps to Horario and Esquerda to AntiHorario. Both are copied as they are, so
            // both true or both false is sent unchanged.
            ComandoPulverizacaoManual.Horario = Direita;
            ComandoPulverizacaoManual.AntiHorario = Esquerda;
            ComandoPulverizacaoManual.Tempo = Tempo;
            // The Bus reply is awaited. The dialog that follows shows it through string
            // interpolation, which uses its ToString text.
            var avisos = await Bus.Send(ComandoPulverizacaoManual).WithSync();
            await MessageDialog.ShowAsync($"{avisos}", null, EventLevel.Info).WithSync();
        }

        protected override Task AlterarStatus()
        {
            return base.AlterarStatus<AvisosPulverizacaoTransistorManual>();
        }

        /// <summary>
        /// The argument is handed to the base method unchanged.
        /// </summary>
        protected override Task AlterarStatusSecao(object arg)
        {
            return base.AlterarStatusSecao<AvisosPulverizacaoTransistorManual>(arg);
        }

        protected override Task AlterarParametros()
        {
            return base.AlterarParametros<AvisosPulverizacaoTransistorManual>();
        }

        protected override Task AlterarContorno()
        {
            return base.AlterarContorno<AvisosPulverizacaoTransistorManual>();
        }

        protected override Task AlterarLinha()
        {
            return base.AlterarLinha<AvisosPulverizacaoTransistorManual>();
        }

        protected override Task AlterarReta()
        {
            return base.AlterarReta<AvisosPulverizacaoTransistorManual>();
        }

        protected override Task PausarLinha()
        {
            return base.PausarLinha<AvisosPulverizacaoTransistorManual>();
        }

        protected override Task CancelarLinha()
        {
            return base.CancelarLinha<AvisosPulverizacaoTransistorManual>();
        }

        protected override void ControladorAlterado()
        {
            base.ControladorAlterado();
        }

        protected override void ComandoControladorAlterado<TComando>(TComando comando)
        {
            // Only manual-transistor commands update ComandoAtual; commands of any other type are
            // ignored. ComandoEditavel is left as it is.
            if (comando is ComandoPulverizacaoTransistorManual cp)
            {
                // A clone of the incoming command is stored, and the setter fires notifications
                // only if it is not Equal to the current one.
                ComandoAtual = cp.Clone();
            }
        }

        /// <summary>
        /// Backing fields for the properties above; they are changed only through those setters, so
        /// every change raises a notification.
        /// </summary>
        private ComandoPulverizacaoLitroTransistorManual comandoPulverizacaoManual;
        private ComandoPulverizacaoTransistorManual comandoPulverizacao;
        private ComandoPulverizacaoTransistorManual comandoEditavel;
        private float? potencia;
        private ushort tempo;
        private float pulsoPorMinutos;
        private bool direita;
        private bool esquerda;
    }
}
