/*
 * Adapts the generic base controller model to ComandoPulverizacaoTransistor and
 * AvisosPulverizacaoTransistor, and reports an IdentidadeTipoControlador whose second value is 2.
 * Initialization only awaits the generic base initialization and ignores its result. Lifecycle
 * tasks delegate to the generic base methods, except section status changes, which go through
 * AlterarStatusSecaoManual. With more than two sections, a request to turn a section on is
 * forwarded only when a neighbour is off or, at either end, all are on, and a request to turn it
 * off only when a neighbour is on or, at an end, all are off.
 */
using Solribex.Maquina.Controladores.Mensagens.Pulverizacao;
using Solribex.Maquina.Controladores.Mensagens.Pulverizacao.ControlandoPulverizacaoTransistor;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloPulverizacao.Sensores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloPulverizacao.Alarmes;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloPulverizacao.Indicadores;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Solribex.Presentation.View;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Pulverizacao
{
    public class ModeloAplicacaoControladorPulverizacaoTransistor : ModeloAplicacaoControladorPulverizacao
    {

        public ModeloAplicacaoControladorPulverizacaoTransistor(Bus bus, MessageDialog messageDialog, SynchronizationContext synchronizationContext) : base(bus, messageDialog, synchronizationContext)
        {
            ComandoAtual = new ComandoPulverizacaoTransistor();
            // ComandoEditavel starts from ComandoAtual.Clone() rather than sharing its reference.
            ComandoEditavel = ComandoAtual.Clone();
        }

        public override IdentidadeTipoControlador IdentidadeTipoControlador => new IdentidadeTipoControlador(IdentidadeTipoAplicacao, 2);
        public override ComandoPulverizacao ComandoPulverizacao => ComandoAtual;

        private ComandoPulverizacaoTransistor _ComandoAtual;
        public ComandoPulverizacaoTransistor ComandoAtual
        {
            get => _ComandoAtual;
            private set
            {
                // object.Equals treats two nulls as equal and otherwise uses the type's Equals, so
                // an equal command causes no assignment and no notifications.
                if (Equals(_ComandoAtual, value))
                    return;

                _ComandoAtual = value;

                // ComandoPulverizacao returns ComandoAtual, so bindings to the base property are
                // notified as well.
                NotifyOfPropertyChange(() => ComandoPulverizacao);
                NotifyOfPropertyChange(() => ComandoAtual);
            }
        }

        private ComandoPulverizacaoTransistor _ComandoEditavel;
        public ComandoPulverizacaoTransistor ComandoEditavel
        {
            get => _ComandoEditavel;
            set
            {
                // Assigning ComandoEditavel only notifies its own binding; it sends nothing and
                // leaves ComandoAtual unchanged.
                if (Equals(_ComandoEditavel, value))
                    return;

                _ComandoEditavel = value;

                NotifyOfPropertyChange(() => ComandoEditavel);
            }
        }

        #region Task
        protected override async Task Inicializar()
        {
            // The bool result is ignored, so no work is loaded and MenuEnabled is left as it was.
            await base.Inicializar<AvisosPulverizacaoTransistor, ComandoPulverizacaoTransistor, MetasSensorPulverizacao, MetasAlarmePulverizacao, IndicadoresPulverizacao, SensoresPulverizacao>().WithSync();
        }
        protected override Task Finalizar() => base.Finalizar<AvisosPulverizacaoTransistor>();
        protected override Task AlterarCorteSecao() => base.AlterarCorteSecao<AvisosPulverizacaoTransistor>();
        /// <summary>
        /// Sends ComandoAtual, not ComandoEditavel.
        /// </summary>
        protected override Task AlterarComando() => base.AlterarComando<ComandoPulverizacaoTransistor>(ComandoAtual);
        protected override Task AlterarStatus() => base.AlterarStatus<AvisosPulverizacaoTransistor>();
        /// <summary>
        /// The Task&lt;bool&gt; from AlterarStatusSecaoManual is returned as a plain Task, so
        /// callers through this override cannot see whether the request was forwarded.
        /// </summary>
        protected override Task AlterarStatusSecao(object arg) => AlterarStatusSecaoManual(arg);
        protected override Task AlterarParametros() => base.AlterarParametros<AvisosPulverizacaoTransistor>();
        protected override Task AlterarContorno() => base.AlterarContorno<AvisosPulverizacaoTransistor>();
        protected override Task AlterarLinha() => base.AlterarLinha<AvisosPulverizacaoTransistor>();
        protected override Task AlterarReta() => base.AlterarReta<AvisosPulverizacaoTransistor>();
        protected override Task PausarLinha() => base.PausarLinha<AvisosPulverizacaoTransistor>();
        protected override Task CancelarLinha() => base.CancelarLinha<AvisosPulverizacaoTransistor>();
        #endregion
        protected override void ComandoControladorAlterado<TComando>(TComando comando)
        {
            if (comando is ComandoPulverizacaoTransistor comandoPulverizacao)
            {
                // Commands of any other type are ignored; a matching one is stored as its Clone()
                // rather than as the received reference.
                ComandoAtual = comandoPulverizacao.Clone();
            }
        }
        /// <summary>
        /// Returns true only when the request is forwarded to the generic base AlterarStatusSecao.
        /// This requires arg to be a ConfiguracaoSecao, Controlador to be not null and its
        /// StatusControlador.Status to be true.
        /// </summary>
        private async Task<bool> AlterarStatusSecaoManual(object arg)
        {
            if (arg is ConfiguracaoSecao secao && Controlador != null && Controlador.StatusControlador.Status)
            {
                // With zero, one or two sections, every request is forwarded with no neighbour
                // check.
                if (!(StatusDasSessoes.Count > 2))
                {
                    await AlterarStatusSecao<AvisosPulverizacaoTransistor>(arg).WithSync();
                    return true;
                }
                else
                {
                    // A result that matches none of the index cases below, such as a negative
                    // index when no section has that name, falls through to false.
                    var indiceSecao = StatusDasSessoes.IndexOf(x => x.Nome == secao.Nome);
                    // True in secao.Status means the requested new state is on. Example with 4
                    // sections showing off,on,on,off: only index 0 or 3 may turn on, and only
                    // index 1 or 2 may turn off.
                    if (secao.Status)
                    {
                        // With off,on,off,on, turning index 0 on is refused because index 1 is on
                        // and not all are on, while turning index 3 on is forwarded by the next
                        // branch because index 2 is off.
                        if (indiceSecao == 0 && (StatusDasSessoes.All(x => x.Status) || !StatusDasSessoes[1].Status))
                        {
                            await AlterarStatusSecao<AvisosPulverizacaoTransistor>(arg).WithSync();
                            return true;
                        }
                        else if (indiceSecao == StatusDasSessoes.Count - 1 && (StatusDasSessoes.All(x => x.Status) || !StatusDasSessoes[indiceSecao - 1].Status))
                        {
                            await AlterarStatusSecao<AvisosPulverizacaoTransistor>(arg).WithSync();
                            return true;
                        }
                        else if (indiceSecao > 0 && indiceSecao < StatusDasSessoes.Count - 1 && (!StatusDasSessoes[indiceSecao - 1].Status || !StatusDasSessoes[indiceSecao + 1].Status))
                        {
                            await AlterarStatusSecao<AvisosPulverizacaoTransistor>(arg).WithSync();
                            return true;
                        }
                    }
                    else
                    {
                        // With on,off,on, turning index 0 off is refused because index 1 is off
                        // and not all are off; index 2 is refused for the same reason, while
                        // middle index 1 is forwarded because index 0 is on.
                        if (indiceSecao == 0 && (StatusDasSessoes.All(x => !x.Status) || StatusDasSessoes[1].Status))
                        {
                            await AlterarStatusSecao<AvisosPulverizacaoTransistor>(arg).WithSync();
                            return true;
                        }
                        else if (indiceSecao == StatusDasSessoes.Count - 1 && (StatusDasSessoes.All(x => !x.Status) || StatusDasSessoes[indiceSecao - 1].Status))
                        {
                            await AlterarStatusSecao<AvisosPulverizacaoTransistor>(arg).WithSync();
                            return true;
                        }
                        else if (indiceSecao > 0 && indiceSecao < StatusDasSessoes.Count - 1 && (StatusDasSessoes[indiceSecao - 1].Status || StatusDasSessoes[indiceSecao + 1].Status))
                        {
                            await AlterarStatusSecao<AvisosPulverizacaoTransistor>(arg).WithSync();
                            return true;
                        }
                    }
                }
            }
            // Reached on a failed precondition and on any refused request, and in both cases the
            // base method is not called.
            return false;

        }
    }
}
