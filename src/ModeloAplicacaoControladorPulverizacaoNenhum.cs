/*
 * Adapts the generic base controller model to the ComandoPulverizacaoPonteH command and
 * AvisosPulverizacaoPonteH warning types, and reports an IdentidadeTipoControlador whose second
 * value is 0. The constructor creates ComandoAtual and sets ComandoEditavel from its Clone(), so
 * the two start as separate references. Every lifecycle task, section status changes included,
 * delegates straight to the generic base methods. Commands reported back through
 * ComandoControladorAlterado replace ComandoAtual, which notifies bindings of both ComandoAtual
 * and the base ComandoPulverizacao.
 */
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Maquina.Controladores.Mensagens.Pulverizacao;
using Solribex.Maquina.Controladores.Mensagens.Pulverizacao.ControlandoPulverizacaoPonteH;
using System.Threading;
using System.Threading.Tasks;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloPulverizacao.Sensores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloPulverizacao.Alarmes;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloPulverizacao.Indicadores;
using Solribex.Presentation.View;
using Solribex.Maquina.Controladores.Mensagens.Pulverizacao.ControlandoPulverizacaoTransistor;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Pulverizacao
{
    public class ModeloAplicacaoControladorPulverizacaoNenhum : ModeloAplicacaoControladorPulverizacao
    {
        public ModeloAplicacaoControladorPulverizacaoNenhum(Bus bus, MessageDialog messageDialog, SynchronizationContext synchronizationContext) : base(bus, messageDialog, synchronizationContext)
        {
            ComandoAtual = new ComandoPulverizacaoPonteH();
            ComandoEditavel = ComandoAtual.Clone();
        }
        /// <summary>
        /// Built anew on each read from IdentidadeTipoAplicacao and the fixed value 0, where the
        /// sibling models in this namespace pass 1 and 2.
        /// </summary>
        public override IdentidadeTipoControlador IdentidadeTipoControlador => new IdentidadeTipoControlador(IdentidadeTipoAplicacao, 0);
        /// <summary>
        /// Exposes ComandoAtual through the base-typed property, which is why the ComandoAtual
        /// setter also raises a notification for ComandoPulverizacao.
        /// </summary>
        public override ComandoPulverizacao ComandoPulverizacao => ComandoAtual;

        private ComandoPulverizacaoPonteH _ComandoAtual;
        public ComandoPulverizacaoPonteH ComandoAtual
        {
            get => _ComandoAtual;
            private set
            {
                // object.Equals treats two nulls as equal and otherwise defers to the type's
                // Equals, so an equal value skips both the assignment and the notifications.
                if (Equals(_ComandoAtual, value))
                    return;

                _ComandoAtual = value;

                NotifyOfPropertyChange(() => ComandoPulverizacao);
                NotifyOfPropertyChange(() => ComandoAtual);
            }
        }

        private ComandoPulverizacaoPonteH _ComandoEditavel;
        public ComandoPulverizacaoPonteH ComandoEditavel
        {
            get => _ComandoEditavel;
            // Assigning ComandoEditavel only notifies its own binding; it sends nothing to the
            // controller and leaves ComandoAtual unchanged.
            set
            {
                if (Equals(_ComandoEditavel, value))
                    return;

                _ComandoEditavel = value;

                NotifyOfPropertyChange(() => ComandoEditavel);
            }
        }

        #region Task
        protected override async Task Inicializar()
        {
            // The bool returned by the base initialization is awaited but ignored here, so no work
            // is loaded and MenuEnabled is not set afterwards.
            await base.Inicializar<AvisosPulverizacaoPonteH, ComandoPulverizacaoPonteH, MetasSensorPulverizacao, MetasAlarmePulverizacao, IndicadoresPulverizacao, SensoresPulverizacao>().WithSync();
        }

        protected override Task Finalizar() => base.Finalizar<AvisosPulverizacaoPonteH>();
        protected override Task AlterarCorteSecao() => base.AlterarCorteSecao<AvisosPulverizacaoPonteH>();
        /// <summary>
        /// Sends ComandoAtual, not ComandoEditavel.
        /// </summary>
        protected override Task AlterarComando() => base.AlterarComando<ComandoPulverizacaoPonteH>(ComandoAtual);
        protected override Task AlterarStatus() => base.AlterarStatus<AvisosPulverizacaoPonteH>();
        /// <summary>
        /// Section status requests reach the base method with no neighbour checks, unlike the
        /// AlterarStatusSecaoManual routing in the other two models.
        /// </summary>
        protected override Task AlterarStatusSecao(object arg) => base.AlterarStatusSecao<AvisosPulverizacaoPonteH>(arg);
        protected override Task AlterarParametros() => base.AlterarParametros<AvisosPulverizacaoPonteH>();
        protected override Task AlterarContorno() => base.AlterarContorno<AvisosPulverizacaoPonteH>();
        protected override Task AlterarLinha() => base.AlterarLinha<AvisosPulverizacaoPonteH>();
        protected override Task AlterarReta() => base.AlterarReta<AvisosPulverizacaoPonteH>();
        protected override Task PausarLinha() => base.PausarLinha<AvisosPulverizacaoPonteH>();
        protected override Task CancelarLinha() => base.CancelarLinha<AvisosPulverizacaoPonteH>();
        #endregion
        protected override void ComandoControladorAlterado<TComando>(TComando comando)
        {
            // Commands of any other type are ignored; a matching one is stored as its Clone()
            // rather than as the received reference.
            if (comando is ComandoPulverizacaoPonteH comandoPulverizacao)
            {
                ComandoAtual = comandoPulverizacao.Clone();
            }
        }
    }
}
