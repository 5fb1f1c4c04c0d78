// Contracts of the maker's controller service (requests, replies, events and the spraying
// commands): plain data written here from this module's callers, not the maker's code.
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Mensagens;
using Solribex.Maquina.Mensagens.ModuloControlador.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposAplicacao.Dados.Parametros;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDeTrabalho.Dados;

namespace Solribex.Maquina.Controladores.Mensagens.Pulverizacao
{
    /// <summary>
    /// A command the spraying controller carries out.
    /// </summary>
    public abstract class ComandoPulverizacao;
}

namespace Solribex.Maquina.Controladores.Mensagens.Pulverizacao.ControlandoPulverizacaoPonteH
{
    public class ComandoPulverizacaoPonteH : ComandoPulverizacao
    {
        public ComandoPulverizacaoPonteH Clone() => (ComandoPulverizacaoPonteH)MemberwiseClone();
    }

    public enum AvisosPulverizacaoPonteH
    {
        Ok = 0,
        DispositivoNaoEncontrado,
        ControladorNaoInicializado,
        SecaoNaoEncontrada
    }
}

namespace Solribex.Maquina.Controladores.Mensagens.Pulverizacao.ControlandoPulverizacaoTransistor
{
    public class ComandoPulverizacaoTransistor : ComandoPulverizacao
    {
        public ComandoPulverizacaoTransistor Clone() => (ComandoPulverizacaoTransistor)MemberwiseClone();
    }

    public enum AvisosPulverizacaoTransistor
    {
        Ok = 0,
        DispositivoNaoEncontrado,
        ControladorNaoInicializado,
        SecaoNaoEncontrada
    }
}

namespace Solribex.Maquina.Controladores.Mensagens.Pulverizacao.ControlandoPulverizacaoTransistorManual
{
    public class ComandoPulverizacaoTransistorManual : ComandoPulverizacao
    {
        public ComandoPulverizacaoTransistorManual Clone() => (ComandoPulverizacaoTransistorManual)MemberwiseClone();
    }

    public enum AvisosPulverizacaoTransistorManual
    {
        Ok = 0,
        DispositivoNaoEncontrado,
        ControladorNaoInicializado,
        SecaoNaoEncontrada
    }

    /// <summary>
    /// Drives the manual transistor valve with a power, a direction and a time.
    /// </summary>
    public class ComandoPulverizacaoLitroTransistorManual : IRequest<AvisosPulverizacaoTransistorManual>
    {
        public ComandoPulverizacaoLitroTransistorManual()
        {
        }

        public ComandoPulverizacaoLitroTransistorManual(IdentidadeDispositivo identidadeDispositivoSessao, IdentidadeDispositivo identidadeDispositivo)
        {
            IdentidadeDispositivoSessao = identidadeDispositivoSessao;
            IdentidadeDispositivo = identidadeDispositivo;
        }

        public IdentidadeDispositivo IdentidadeDispositivoSessao { get; }
        public IdentidadeDispositivo IdentidadeDispositivo { get; }
        public float Potencia { get; set; }
        public bool Horario { get; set; }
        public bool AntiHorario { get; set; }
        public ushort Tempo { get; set; }
    }
}

namespace Solribex.Maquina.Controladores.Mensagens.Controladores
{
    public enum AvisosControlador
    {
        Ok = 0,
        ControladorNaoInicializado
    }

    /// <summary>
    /// A request to the controller service about one controller type of a device.
    /// </summary>
    public abstract class RequisicaoControlador<TResposta>(IdentidadeDispositivo identidadeDispositivo, IdentidadeTipoControlador identidadeTipoControlador)
        : IRequest<TResposta>
    {
        public IdentidadeDispositivo IdentidadeDispositivo { get; } = identidadeDispositivo;
        public IdentidadeTipoControlador IdentidadeTipoControlador { get; } = identidadeTipoControlador;
    }

    public sealed class InicializarControlador<TAvisos>(IdentidadeDispositivo d, IdentidadeTipoControlador t) : RequisicaoControlador<Result<Controlador, TAvisos>>(d, t);

    public sealed class FinalizarControlador<TAvisos>(IdentidadeDispositivo d, IdentidadeTipoControlador t) : RequisicaoControlador<TAvisos>(d, t);

    public sealed class AlterarStatusControlador<TAvisos>(IdentidadeDispositivo d, IdentidadeTipoControlador t, bool status) : RequisicaoControlador<TAvisos>(d, t)
    {
        public bool Status { get; } = status;
    }

    /// <summary>
    /// Asks for one section to be set to the status it carries.
    /// </summary>
    public sealed class AlterarStatusSecaoControlador<TAvisos>(IdentidadeDispositivo d, IdentidadeTipoControlador t, ConfiguracaoSecao secao) : RequisicaoControlador<TAvisos>(d, t)
    {
        public ConfiguracaoSecao Secao { get; } = secao;
    }

    public sealed class AlterarParametrosControlador<TAvisos>(IdentidadeDispositivo d, IdentidadeTipoControlador t, ColecaoParametroTipoAplicacao colecaoParametros) : RequisicaoControlador<TAvisos>(d, t)
    {
        public ColecaoParametroTipoAplicacao ColecaoParametros { get; } = colecaoParametros;
    }

    public sealed class AlterarCorteSecaoControlador<TAvisos>(IdentidadeDispositivo d, IdentidadeTipoControlador t) : RequisicaoControlador<TAvisos>(d, t);

    public sealed class AlterarContornoControlador<TAvisos>(IdentidadeDispositivo d, IdentidadeTipoControlador t) : RequisicaoControlador<TAvisos>(d, t);

    public sealed class AlterarLinhaControlador<TAvisos>(IdentidadeDispositivo d, IdentidadeTipoControlador t) : RequisicaoControlador<TAvisos>(d, t);

    public sealed class AlterarRetaControlador<TAvisos>(IdentidadeDispositivo d, IdentidadeTipoControlador t) : RequisicaoControlador<TAvisos>(d, t);

    public sealed class PausarLinhaControlador<TAvisos>(IdentidadeDispositivo d, IdentidadeTipoControlador t) : RequisicaoControlador<TAvisos>(d, t);

    public sealed class CancelarLinhaControlador<TAvisos>(IdentidadeDispositivo d, IdentidadeTipoControlador t) : RequisicaoControlador<TAvisos>(d, t);

    public sealed class AlterarComandoControlador<TComando>(IdentidadeDispositivo d, IdentidadeTipoControlador t, TComando comando) : RequisicaoControlador<AvisosControlador>(d, t)
    {
        public TComando Comando { get; } = comando;
    }

    /// <summary>
    /// Reads the job the controller saved, as its work session.
    /// </summary>
    public sealed class CarregarTrabalhoControlador(IdentidadeDispositivo d, IdentidadeTipoControlador t) : RequisicaoControlador<Result<SessaoDeTrabalho, AvisosControlador>>(d, t);

    /// <summary>
    /// Published after the controller's state or its sections changed.
    /// </summary>
    public sealed record ControladorAtualizado(Controlador Controlador);

    public sealed record ComandoControladorAtualizado<TComando>(IdentidadeControlador Identidade, TComando Comando);
}
