/*
 * Adapts the generic base controller model to ComandoPulverizacaoPonteH and
 * AvisosPulverizacaoPonteH, and reports an IdentidadeTipoControlador whose second value is 1.
 * Initialization loads work only when the base initialization returns true, then enables the menu
 * either way. Most lifecycle tasks delegate straight to the generic base methods, but section
 * status changes pass through AlterarStatusSecaoManual. With more than two sections, that method
 * forwards a request to turn a section on only when a neighbour is off or, at either end, all are
 * on, and a request to turn it off only when a neighbour is on or, at an end, all are off.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloPulverizacao.Alarmes;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloPulverizacao.Indicadores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloPulverizacao.Sensores;
using Solribex.Maquina.Controladores.Mensagens.Pulverizacao;
using Solribex.Maquina.Controladores.Mensagens.Pulverizacao.ControlandoPulverizacaoPonteH;
using Solribex.Maquina.Controladores.Mensagens.Pulverizacao.ControlandoPulverizacaoTransistor;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Presentation.View;
using Solribex.Framework.Aplicacao.Messaging;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Pulverizacao
{
    public class ModeloAplicacaoControladorPulverizacaoPonteH : ModeloAplicacaoControladorPulverizacao
    {
        public ModeloAplicacaoControladorPulverizacaoPonteH(Bus bus, MessageDialog messageDialog, SynchronizationContext synchronizationContext) : base(bus, messageDialog, synchronizationContext)
        {
            ComandoAtual = new ComandoPulverizacaoPonteH();
            // ComandoEditavel starts from ComandoAtual.Clone() instead of sharing its reference.
            ComandoEditavel = ComandoAtual.Clone();
        }
        public override IdentidadeTipoControlador IdentidadeTipoControlador => new IdentidadeTipoControlador(IdentidadeTipoAplicacao, 1);
        public override ComandoPulverizacao ComandoPulverizacao => ComandoAtual;

        private ComandoPulverizacaoPonteH _ComandoAtual;
        public ComandoPulverizacaoPonteH ComandoAtual
        {
            get => _ComandoAtual;
            private set
            {
                // object.Equals treats two nulls as equal and otherwise uses the type's Equals, so
                // an equal command causes no assignment and no notifications.
                if (Equals(_ComandoAtual, value))
                    return;

                _ComandoAtual = value;

                // ComandoPulverizacao returns ComandoAtual, so bindings to the base property must
                // be told it changed too.
                NotifyOfPropertyChange(() => ComandoPulverizacao);
                NotifyOfPropertyChange(() => ComandoAtual);
            }
        }

        private ComandoPulverizacaoPonteH _ComandoEditavel;
        public ComandoPulverizacaoPonteH ComandoEditavel
        {
            get => _ComandoEditavel;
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
            // ComandandoCarregarTrabalho runs only when the generic base initialization reports
            // true.
            if (await base.Inicializar<AvisosPulverizacaoPonteH, ComandoPulverizacaoPonteH, MetasSensorPulverizacao, MetasAlarmePulverizacao, IndicadoresPulverizacao, SensoresPulverizacao>().WithSync())
                await base.ComandandoCarregarTrabalho().WithSync();

            // Reached whether initialization succeeded or not, but an exception from either await
            // skips it.
            MenuEnabled = true;
        }
        protected override Task Finalizar() => base.Finalizar<AvisosPulverizacaoPonteH>();
        protected override Task AlterarCorteSecao() => base.AlterarCorteSecao<AvisosPulverizacaoPonteH>();
        /// <summary>
        /// Sends ComandoAtual, not ComandoEditavel.
        /// </summary>
        protected override Task AlterarComando() => base.AlterarComando<ComandoPulverizacaoPonteH>(ComandoAtual);
        protected override Task AlterarStatus() => base.AlterarStatus<AvisosPulverizacaoPonteH>();
        /// <summary>
        /// AlterarStatusSecaoManual returns Task&lt;bool&gt;, which fits the Task return type, so
        /// callers through this override cannot see the bool.
        /// </summary>
        protected override Task AlterarStatusSecao(object arg) => AlterarStatusSecaoManual(arg);
        protected override Task AlterarParametros() => base.AlterarParametros<AvisosPulverizacaoPonteH>();
        protected override Task AlterarContorno() => base.AlterarContorno<AvisosPulverizacaoPonteH>();
        protected override Task AlterarLinha() => base.AlterarLinha<AvisosPulverizacaoPonteH>();
        protected override Task AlterarReta() => base.AlterarReta<AvisosPulverizacaoPonteH>();
        protected override Task PausarLinha() => base.PausarLinha<AvisosPulverizacaoPonteH>();
        protected override Task CancelarLinha() => base.CancelarLinha<AvisosPulverizacaoPonteH>();
        #endregion
        protected override void ComandoControladorAlterado<TComando>(TComando comando)
        {
            if (comando is ComandoPulverizacaoPonteH comandoPulverizacao)
            {
                ComandoAtual = comandoPulverizacao.Clone();
            }
        }
        /// <summary>
        /// Returns true only when the request was forwarded to the generic base AlterarStatusSecao.
        /// Nothing is forwarded unless arg is a ConfiguracaoSecao, Controlador is not null and its
        /// StatusControlador.Status is true.
        /// </summary>
        private async Task<bool> AlterarStatusSecaoManual(object arg)
        {
            if (arg is ConfiguracaoSecao secao && Controlador != null && Controlador.StatusControlador.Status)
            {
                // With zero, one or two sections, every request is forwarded with no neighbour
                // check.
                if (!(StatusDasSessoes.Count > 2))
                {
                    await AlterarStatusSecao<AvisosPulverizacaoPonteH>(arg).WithSync();
                    return true;
                }
                else
                {
                    // A result that matches none of the three index cases below, such as a
                    // negative index when no section has that name, falls through to false.
                    var indiceSecao = StatusDasSessoes.IndexOf(x => x.Nome == secao.Nome);
                    // secao.Status is read as the new state, so true means turning the section on.
                    // Example with 5 sections showing on,on,off,off,on: index 2 may turn on
                    // because index 1 is on... it may turn on because index 3 is off, which makes
                    // it an edge.
                    if (secao.Status)
                    {
                        // With three sections showing off,on,on, turning index 0 on is refused,
                        // because index 1 is on and not all are on; with on,on,on it is forwarded
                        // by the All check.
                        if (indiceSecao == 0 && (StatusDasSessoes.All(x => x.Status) || !StatusDasSessoes[1].Status))
                        {
                            await AlterarStatusSecao<AvisosPulverizacaoPonteH>(arg).WithSync();
                            return true;
                        }
                        else if (indiceSecao == StatusDasSessoes.Count - 1 && (StatusDasSessoes.All(x => x.Status) || !StatusDasSessoes[indiceSecao - 1].Status))
                        {
                            await AlterarStatusSecao<AvisosPulverizacaoPonteH>(arg).WithSync();
                            return true;
                        }
                        else if (indiceSecao > 0 && indiceSecao < StatusDasSessoes.Count - 1 && (!StatusDasSessoes[indiceSecao - 1].Status || !StatusDasSessoes[indiceSecao + 1].Status))
                        {
                            await AlterarStatusSecao<AvisosPulverizacaoPonteH>(arg).WithSync();
                            return true;
                        }
                    }
                    else
                    {
                        // Turning off uses the opposite conditions: with on,on,off,off,on, index 0
                        // may turn off because index 1 is on, while index 4 is refused because
                        // index 3 is off and not all are off.
                        if (indiceSecao == 0 && (StatusDasSessoes.All(x => !x.Status) || StatusDasSessoes[1].Status))
                        {
                            await AlterarStatusSecao<AvisosPulverizacaoPonteH>(arg).WithSync();
                            return true;
                        }
                        else if (indiceSecao == StatusDasSessoes.Count - 1 && (StatusDasSessoes.All(x => !x.Status) || StatusDasSessoes[indiceSecao - 1].Status))
                        {
                            await AlterarStatusSecao<AvisosPulverizacaoPonteH>(arg).WithSync();
                            return true;
                        }
                        else if (indiceSecao > 0 && indiceSecao < StatusDasSessoes.Count - 1 && (StatusDasSessoes[indiceSecao - 1].Status || StatusDasSessoes[indiceSecao + 1].Status))
                        {
                            await AlterarStatusSecao<AvisosPulverizacaoPonteH>(arg).WithSync();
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
