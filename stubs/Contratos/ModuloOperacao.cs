// Contracts of the maker's operation module (device session, work sessions, alarm records): plain
// data written here from this module's callers, not the maker's code.
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Mensagens;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosAplicando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.Indicadores.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDeTrabalho.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados;

namespace Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo
{
    public enum AvisosSessaoDoDispositivo
    {
        Ok = 0,
        SessaoFechada
    }

    /// <summary>
    /// Reads the open session of the device this terminal runs on.
    /// </summary>
    public sealed class ObterSessaoDoDispositivo : IRequest<Result<SessaoDoDispositivo, AvisosSessaoDoDispositivo>>;
}

namespace Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados
{
    public sealed record IdentidadeSessaoDoDispositivo(IdentidadeDispositivo IdentidadeDispositivo);

    public sealed record SessaoDoDispositivo(IdentidadeSessaoDoDispositivo Identidade);
}

namespace Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDeTrabalho
{
    public enum AvisosSessaoDeTrabalho
    {
        Ok = 0,
        TrabalhoNaoEncontrado
    }

    /// <summary>
    /// Reads one page of the work sessions of a job on a device.
    /// </summary>
    public sealed class ObterTodasSessoesDeTrabalhoPorTrabalhoPorAplicacao(
        IdentidadeDispositivo identidadeDispositivo,
        IdentidadeTrabalhoPorAplicacao identidadeTrabalhoPorAplicacao,
        int pagina,
        int tamanhoPagina,
        bool sincronizado) : IRequest<Result<Pagina<SessaoDeTrabalho>, AvisosSessaoDeTrabalho>>
    {
        public IdentidadeDispositivo IdentidadeDispositivo { get; } = identidadeDispositivo;
        public IdentidadeTrabalhoPorAplicacao IdentidadeTrabalhoPorAplicacao { get; } = identidadeTrabalhoPorAplicacao;
        public int Pagina { get; } = pagina;
        public int TamanhoPagina { get; } = tamanhoPagina;
        public bool Sincronizado { get; } = sincronizado;
    }
}

namespace Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDeTrabalho.Dados
{
    public sealed record IdentidadeSessaoDeTrabalho(IdentidadeDispositivo IdentidadeDispositivo, int Valor);

    public sealed record IdentidadeTrabalhoPorAplicacao(int Valor);

    /// <summary>
    /// One working session of a job, with the indicators it gathered.
    /// </summary>
    public sealed record SessaoDeTrabalho(
        IdentidadeSessaoDeTrabalho Identidade,
        IdentidadeTrabalhoPorAplicacao IdentidadeTrabalhoPorAplicacaoApontado,
        ColecaoValorIndicador ColecaoValorIndicador);
}

namespace Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDeTrabalho.Eventos
{
    public sealed record SessaoDeTrabalhoAlterada(SessaoDeTrabalho Sessao);
}

namespace Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados
{
    public sealed record IdentidadeApontamentoAlarme(IdentidadeDispositivoAplicando IdentidadeDispositivoAplicando);

    public sealed record ApontamentoAlarme(IdentidadeApontamentoAlarme Identidade);

    /// <summary>
    /// An alarm record as it is raised, with the sensors of its application type.
    /// </summary>
    public sealed record ApontamentoAlarme<TSensores>(IdentidadeApontamentoAlarme Identidade)
    {
        public ApontamentoAlarme CriarApontamentoAlarme() => new(Identidade);
    }
}

namespace Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido.Dados
{
    public sealed record IdentidadeApontamentoAlarmeResumido(IdentidadeDispositivoAplicando IdentidadeDispositivoAplicando);

    public sealed record ApontamentoAlarmeResumido(IdentidadeApontamentoAlarmeResumido Identidade);

    public sealed record ApontamentoAlarmeResumido<TSensores>(IdentidadeApontamentoAlarmeResumido Identidade)
    {
        public ApontamentoAlarmeResumido CriarApontamentoAlarmeResumido() => new(Identidade);
    }
}

namespace Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarme
{
    public sealed record ApontamentoAlarmeAlterada<TSensores>(ApontamentoAlarme<TSensores> ApontamentoAlarme);
}

namespace Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarmeResumido
{
    public sealed record ApontamentoAlarmeResumidoAlterada<TSensores>(ApontamentoAlarmeResumido<TSensores> ApontamentoAlarmeResumido);
}
