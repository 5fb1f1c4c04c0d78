// Contracts of the maker's controller module (devices, controllers, parameters, indicators):
// plain data written here from this module's callers, not the maker's code.
using System.ComponentModel;
using System.Reflection;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.ComponentesTeorico;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosControlando;
using Solribex.Maquina.Mensagens;
using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosAplicando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.Indicadores.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.Sensores.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposAplicacao.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposAplicacao.Dados.Parametros;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Microcontroladores.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDeTrabalho.Dados;
using Solribex.Mathematics.Model.Dimensions.Length;

namespace Solribex.Maquina.Mensagens
{
    public sealed record IdentidadeDispositivo(int Valor);
}

namespace Solribex.Maquina.Mensagens.ModuloControlador.Dados
{
    /// <summary>
    /// A controller as the controller service reports it: who it is, how it is set up and its state.
    /// </summary>
    public class Controlador
    {
        public IdentidadeControlador Identidade { get; set; }
        public ConfiguracaoControlador ConfiguracaoControlador { get; set; }
        public StatusControlador StatusControlador { get; set; }
    }

    public sealed record IdentidadeControlador(IdentidadeDispositivo IdentidadeDispositivo, IdentidadeTipoControlador IdentidadeTipoControlador);

    public class ConfiguracaoControlador
    {
        public ColecaoMeta<MetaIndicador> ColecaoMetaIndicador { get; set; }
        public ColecaoMeta<MetaSensor> ColecaoMetaSensor { get; set; }
        public ColecaoMeta<MetaAlarme> ColecaoMetaAlarme { get; set; }
        public SessaoDeTrabalho SessaoDeTrabalho { get; set; }
        public ColecaoParametroTipoAplicacao ColecaoParametros { get; set; }

        /// <summary>
        /// The parameters of the collection read into a new <typeparamref name="TParametro"/>.
        /// </summary>
        public TParametro ObterParametro<TParametro>() where TParametro : ParametroTipoAplicacaoBase, new()
        {
            var parametro = new TParametro();
            parametro.SubstituirValores(ColecaoParametros.ListaParametros, false);
            return parametro;
        }
    }

    public class StatusControlador
    {
        public IReadOnlyList<ValorSensor> Sensores { get; set; } = [];
        public float? Velocidade { get; set; }
        public bool Status { get; set; }
        public IReadOnlyList<ConfiguracaoSecao> Secoes { get; set; } = [];
    }

    public sealed class ColecaoMeta<TMeta>(IEnumerable<TMeta> metas)
    {
        public IReadOnlyList<TMeta> ListaMetas { get; } = [.. metas];
    }
}

namespace Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados
{
    /// <summary>
    /// A controller type of an application type: 0 none, 1 H-bridge, 2 transistor, 4 manual transistor.
    /// </summary>
    public sealed record IdentidadeTipoControlador(IdentidadeTipoAplicacao IdentidadeTipoAplicacao, byte Valor)
    {
        public IdentidadeTipoControlador() : this(null, 0)
        {
        }
    }

    /// <summary>
    /// One boom section: its place, width, name and whether it is open. Compared by reference.
    /// </summary>
    public class ConfiguracaoSecao(LocalControlador localControlador, Metre largura, string nome, bool status, bool travada)
    {
        public LocalControlador LocalControlador { get; } = localControlador;
        public Metre Largura { get; } = largura;
        public string Nome { get; } = nome;
        public bool Status { get; set; } = status;
        public bool Travada { get; } = travada;
    }
}

namespace Solribex.Maquina.Mensagens.ModuloControlador.TiposAplicacao.Dados
{
    public sealed record IdentidadeTipoAplicacao(int Valor);
}

namespace Solribex.Maquina.Mensagens.ModuloControlador.TiposAplicacao.Dados.Parametros
{
    public sealed record ParametroTipoAplicacao(string Nome, object Valor);

    public class ColecaoParametroTipoAplicacao(IEnumerable<ParametroTipoAplicacao> parametros)
    {
        public IReadOnlyList<ParametroTipoAplicacao> ListaParametros { get; } = [.. parametros];
    }

    /// <summary>
    /// Parameters of an application type: each public property is one parameter, listed and
    /// replaced by its name. Two sets are equal when every parameter is.
    /// </summary>
    public abstract class ParametroTipoAplicacaoBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public IEnumerable<ParametroTipoAplicacao> ListarParametros()
            => GetType().GetProperties().Select(p => new ParametroTipoAplicacao(p.Name, p.GetValue(this))).ToList();

        public void SubstituirValores(IEnumerable<ParametroTipoAplicacao> parametros, bool notify)
        {
            foreach (var parametro in parametros)
            {
                GetType().GetProperty(parametro.Nome)?.SetValue(this, parametro.Valor);
                if (notify)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(parametro.Nome));
                }
            }
        }

        public override bool Equals(object obj)
            => obj is ParametroTipoAplicacaoBase outro && outro.GetType() == GetType() && outro.ListarParametros().SequenceEqual(ListarParametros());

        public override int GetHashCode() => GetType().GetHashCode();
    }
}

namespace Solribex.Maquina.Mensagens.ModuloControlador.Indicadores.Dados
{
    public sealed record IdentidadeIndicador(string Nome);

    public sealed record ValorIndicador(IdentidadeIndicador Identidade, float Valor);

    public class ColecaoValorIndicador(IEnumerable<ValorIndicador> indicadores)
    {
        public IReadOnlyList<ValorIndicador> ListaIndicadores { get; } = [.. indicadores];
    }

    public sealed record MetaIndicador(string Nome, float Valor);
}

namespace Solribex.Maquina.Mensagens.ModuloControlador.Sensores.Dados
{
    public sealed record ValorSensor(string Nome, float Valor);

    public sealed record MetaSensor(string Nome, float Valor);
}

namespace Solribex.Maquina.Mensagens.ModuloControlador.Alarmes.Dados
{
    public sealed record MetaAlarme(string Nome, float Valor);
}

namespace Solribex.Maquina.Mensagens.ModuloControlador.DispositivosAplicando.Dados
{
    public sealed record IdentidadeDispositivoAplicando(IdentidadeDispositivo IdentidadeDispositivo, IdentidadeTipoAplicacao IdentidadeTipoAplicacao);

    /// <summary>
    /// The device as it applies one application type: its targets.
    /// </summary>
    public class DispositivoAplicando
    {
        public IdentidadeDispositivoAplicando Identidade { get; set; }
        public ColecaoMeta<MetaIndicador> ColecaoMetaIndicador { get; set; } = new([]);
        public ColecaoMeta<MetaSensor> ColecaoMetaSensor { get; set; } = new([]);
        public ColecaoMeta<MetaAlarme> ColecaoMetaAlarme { get; set; } = new([]);
    }

    public class DispositivoAplicando<TParametros> : DispositivoAplicando
    {
        public TParametros Parametros { get; set; }
    }
}

namespace Solribex.Maquina.Mensagens.ModuloControlador.DispositivosAplicando
{
    public enum AvisosDispositivoAplicando
    {
        Ok = 0,
        DispositivoNaoEncontrado
    }

    /// <summary>
    /// Reads the applying device; when <paramref name="inicializar"/> is true one with no targets is
    /// created if there is none.
    /// </summary>
    public sealed class ObterDispositivoAplicando<TParametros>(IdentidadeDispositivo identidadeDispositivoSessao, IdentidadeDispositivoAplicando identidade, bool inicializar)
        : IRequest<Result<DispositivoAplicando<TParametros>, AvisosDispositivoAplicando>>
    {
        public IdentidadeDispositivo IdentidadeDispositivoSessao { get; } = identidadeDispositivoSessao;
        public IdentidadeDispositivoAplicando Identidade { get; } = identidade;
        public bool Inicializar { get; } = inicializar;
    }

    public sealed class AlterarDispositivoAplicando<TParametros>(IdentidadeDispositivo identidadeDispositivo, DispositivoAplicando<TParametros> dispositivoAplicando)
        : IRequest<AvisosDispositivoAplicando>
    {
        public IdentidadeDispositivo IdentidadeDispositivo { get; } = identidadeDispositivo;
        public DispositivoAplicando<TParametros> DispositivoAplicando { get; } = dispositivoAplicando;
    }

    /// <summary>
    /// Published after an applying device was changed.
    /// </summary>
    public sealed class DispositivoAplicandoAtualizado(DispositivoAplicando dispositivoAplicando)
    {
        public DispositivoAplicando DispositivoAplicando { get; } = dispositivoAplicando;
    }
}

namespace Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados
{
    public sealed record IdentidadeDispositivoControlando(IdentidadeDispositivo IdentidadeDispositivo, IdentidadeTipoControlador IdentidadeTipoControlador);

    /// <summary>
    /// The device as it controls one controller type: its components and sections. Compared by
    /// reference.
    /// </summary>
    public class DispositivoControlando
    {
        public IdentidadeDispositivoControlando Identidade { get; set; }
        public ComponenteTeorico ComponenteTeorico1 { get; set; } = new();
        public ComponenteTeorico ComponenteTeorico2 { get; set; } = new();
        public ComponenteTeorico ComponenteMagneto1 { get; set; } = new();
        public ComponenteTeorico ComponenteMagneto2 { get; set; } = new();
        public IReadOnlyList<SecaoDispositivoControlando> Secoes { get; set; } = [];
    }

    public class DispositivoControlando<TParametros> : DispositivoControlando
    {
        public TParametros Parametros { get; set; }
    }
}

namespace Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando
{
    public enum AvisosDispositivoControlando
    {
        Ok = 0,
        OK = Ok,
        DispositivoNaoEncontrado
    }

    /// <summary>
    /// Reads the controlling device; when section widths are given, one with those sections is
    /// created if there is none.
    /// </summary>
    public sealed class ObterDispositivoControlando<TParametros>(IdentidadeDispositivo identidadeDispositivoSessao, IdentidadeDispositivoControlando identidade, IReadOnlyList<Metre> largurasSecoes)
        : IRequest<Result<DispositivoControlando<TParametros>, AvisosDispositivoControlando>>
    {
        public IdentidadeDispositivo IdentidadeDispositivoSessao { get; } = identidadeDispositivoSessao;
        public IdentidadeDispositivoControlando Identidade { get; } = identidade;
        public IReadOnlyList<Metre> LargurasSecoes { get; } = largurasSecoes;
    }

    public sealed class AlterarDispositivoControlando<TParametros>(IdentidadeDispositivo identidadeDispositivo, DispositivoControlando<TParametros> dispositivoControlando)
        : IRequest<AvisosDispositivoControlando>
    {
        public IdentidadeDispositivo IdentidadeDispositivo { get; } = identidadeDispositivo;
        public DispositivoControlando<TParametros> DispositivoControlando { get; } = dispositivoControlando;
    }

    /// <summary>
    /// Published after a controlling device was changed, with its parameters as a collection.
    /// </summary>
    public sealed class DispositivoControlandoAtualizado(DispositivoControlando dispositivoControlando, ColecaoParametroTipoAplicacao colecaoParametros)
    {
        public DispositivoControlando DispositivoControlando { get; } = dispositivoControlando;
        public ColecaoParametroTipoAplicacao ColecaoParametros { get; } = colecaoParametros;
    }
}

namespace Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados
{
    /// <summary>
    /// A component (flow controller or output) of a microcontroller.
    /// </summary>
    public sealed record IdentidadeComponente(IdentidadeMicrocontrolador IdentidadeMicrocontrolador, int Valor)
    {
        public IdentidadeComponente() : this(null, 0)
        {
        }
    }
}

namespace Solribex.Maquina.Mensagens.ModuloEmbarcado.Microcontroladores.Dados
{
    public sealed record IdentidadeMicrocontrolador(int Valor);
}
