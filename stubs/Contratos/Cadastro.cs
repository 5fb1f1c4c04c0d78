// Contracts of the maker's registry module (spraying devices, targets, parameters, indicators):
// plain data written here from this module's callers, not the maker's code.
using System.ComponentModel;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloPulverizacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloPulverizacao.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloPulverizacao.TiposControlador;
using Solribex.Maquina.Mensagens;
using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosAplicando;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosAplicando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.Indicadores.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.Sensores.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposAplicacao.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposAplicacao.Dados.Parametros;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados;
using Solribex.Mathematics.Model.Dimensions.Length;

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao
{
    public static class FabricaIdentidadeTipoAplicacao
    {
        public static IdentidadeTipoAplicacao Pulverizacao { get; } = new(1);
    }
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.ComponentesTeorico
{
    /// <summary>
    /// The position of a section on the boom, counted from 1.
    /// </summary>
    public enum LocalControlador : byte
    {
    }

    /// <summary>
    /// A component the device is set up with; no identity means none is assigned.
    /// </summary>
    public class ComponenteTeorico
    {
        public IdentidadeComponente IdentidadeComponente { get; set; }
    }
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosControlando
{
    public class SecaoDispositivoControlando
    {
        public ComponentesTeorico.ComponenteTeorico ComponenteTeorico0 { get; set; } = new();
        public Metre Largura { get; set; }
    }
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloPulverizacao
{
    /// <summary>
    /// A list of values that is replaced as a whole.
    /// </summary>
    public abstract class ValoresPulverizacao<TValor> : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public IReadOnlyList<TValor> Valores { get; private set; } = [];

        public void SubstituirValores(IEnumerable<TValor> valores, bool notify)
        {
            Valores = [.. valores];
            if (notify)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Valores)));
            }
        }
    }

    /// <summary>
    /// Targets that can be listed back and copied.
    /// </summary>
    public abstract class MetasPulverizacao<TMeta, TMetas> : ValoresPulverizacao<TMeta>
        where TMetas : MetasPulverizacao<TMeta, TMetas>, new()
    {
        public IEnumerable<TMeta> ListarMetas() => Valores;

        public TMetas Clone()
        {
            var copia = new TMetas();
            copia.SubstituirValores(Valores, false);
            return copia;
        }
    }
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloPulverizacao.Alarmes
{
    public class MetasAlarmePulverizacao : MetasPulverizacao<MetaAlarme, MetasAlarmePulverizacao>;
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloPulverizacao.Sensores
{
    public class MetasSensorPulverizacao : MetasPulverizacao<MetaSensor, MetasSensorPulverizacao>;

    public class SensoresPulverizacao : ValoresPulverizacao<ValorSensor>;
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloPulverizacao.Indicadores
{
    public class MetasIndicadorPulverizacao : MetasPulverizacao<MetaIndicador, MetasIndicadorPulverizacao>;

    /// <summary>
    /// The spraying indicators; each indicator identity names the property it fills.
    /// </summary>
    public class IndicadoresPulverizacao : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public float? AreaPercorridaHectare { get; set; }
        public float? RendimentoHectare { get; set; }
        public float? TempoTrabalhado { get; set; }
        public float? TempoTranslado { get; set; }
        public float? TempoParado { get; set; }
        public float? MediaDoseRealPorTrabalho { get; set; }
        public float? MediaErroDosePorTrabalho { get; set; }
        public float? QuantidadeProdutoGasto { get; set; }
        public float? NivelTanqueAtual { get; set; }
        public float? AreaAplicada { get; set; }
        public float? AreaTotal { get; set; }
        public float? ProdutoTotalAplicado { get; set; }
        public float? DistanciaAplicada { get; set; }
        public float? DistanciaPercorrida { get; set; }
        public float? QuantidadedeCalibracao { get; set; }
        public float? QuantidadedeAbastecimento { get; set; }
        public float? ProdutoAplicado { get; set; }

        public void SubstituirValores(IEnumerable<ValorIndicador> indicadores, bool notify)
        {
            foreach (var indicador in indicadores)
            {
                GetType().GetProperty(indicador.Identidade.Nome)?.SetValue(this, (float?)indicador.Valor);
                if (notify)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(indicador.Identidade.Nome));
                }
            }
        }
    }

    public static class FabricaIdentidadeIndicadorPulverizacao
    {
        public static IdentidadeIndicador AreaAplicada { get; } = new(nameof(AreaAplicada));
        public static IdentidadeIndicador AreaPercorridaHectare { get; } = new(nameof(AreaPercorridaHectare));
        public static IdentidadeIndicador DistanciaAplicada { get; } = new(nameof(DistanciaAplicada));
        public static IdentidadeIndicador DistanciaPercorrida { get; } = new(nameof(DistanciaPercorrida));
        public static IdentidadeIndicador TempoParado { get; } = new(nameof(TempoParado));
        public static IdentidadeIndicador TempoTrabalhado { get; } = new(nameof(TempoTrabalhado));
        public static IdentidadeIndicador TempoTranslado { get; } = new(nameof(TempoTranslado));
        public static IdentidadeIndicador RendimentoHectare { get; } = new(nameof(RendimentoHectare));
    }
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloPulverizacao.TiposAplicacao
{
    public class ParametroTipoAplicacaoPulverizacao : ParametroTipoAplicacaoBase
    {
        public float? Proporcional { get; set; }
        public float? Integral { get; set; }
        public float? Derivativa { get; set; }
        public float? ZonaMorta { get; set; }
        public string NomeDoProduto { get; set; }
        public float? PorcentagemErroDesligamentoValvula { get; set; }
        public float? VazaoMinima { get; set; }
        public bool? InverterValvula { get; set; }
        public bool? RetornoCalibrado { get; set; }
        public float? Dose1 { get; set; }
        public float? Dose2 { get; set; }
        public float? Dose3 { get; set; }
        public double? VelocidadeDeSimulacao { get; set; }
        public double? CapacidadeDoTanque { get; set; }

        public ParametroTipoAplicacaoPulverizacao Clone()
        {
            var copia = new ParametroTipoAplicacaoPulverizacao();
            copia.SubstituirValores(ListarParametros(), false);
            return copia;
        }
    }
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloPulverizacao.TiposControlador
{
    public enum IdentidadeTipoControladorPulverizacao : byte
    {
        Nenhum = 0,
        PonteH = 1,
        Transistor = 2,
        TransistorManual = 4
    }
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloPulverizacao.DispositivosControlando
{
    public static class RepositorioDispositivoControlandoPulverizacao
    {
        public static Task<Result<DispositivoControlando<ParametroTipoAplicacaoPulverizacao>, AvisosDispositivoControlando>> Obter(
            Bus bus, IdentidadeDispositivo identidadeDispositivoSessao, IdentidadeDispositivo identidadeDispositivo, IdentidadeTipoControladorPulverizacao tipoControlador)
            => ObterOuInicializar(bus, identidadeDispositivoSessao, identidadeDispositivo, tipoControlador, null);

        /// <summary>
        /// Without section widths this only reads; with them, a missing device is created with
        /// those sections.
        /// </summary>
        public static Task<Result<DispositivoControlando<ParametroTipoAplicacaoPulverizacao>, AvisosDispositivoControlando>> ObterOuInicializar(
            Bus bus, IdentidadeDispositivo identidadeDispositivoSessao, IdentidadeDispositivo identidadeDispositivo, IdentidadeTipoControladorPulverizacao tipoControlador, IReadOnlyList<Metre> largurasSecoes)
            => bus.Send(new ObterDispositivoControlando<ParametroTipoAplicacaoPulverizacao>(
                identidadeDispositivoSessao,
                new IdentidadeDispositivoControlando(identidadeDispositivo, new IdentidadeTipoControlador(FabricaIdentidadeTipoAplicacao.Pulverizacao, (byte)tipoControlador)),
                largurasSecoes));

        public static Task<AvisosDispositivoControlando> Alterar(
            Bus bus, IdentidadeDispositivo identidadeDispositivo, DispositivoControlando<ParametroTipoAplicacaoPulverizacao> dispositivoControlando)
            => bus.Send(new AlterarDispositivoControlando<ParametroTipoAplicacaoPulverizacao>(identidadeDispositivo, dispositivoControlando));
    }
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloPulverizacao.DispositivosAplicando
{
    public static class RepositorioDispositivoAplicandoPulverizacao
    {
        public static Task<Result<DispositivoAplicando<ParametroTipoAplicacaoPulverizacao>, AvisosDispositivoAplicando>> Obter(
            Bus bus, IdentidadeDispositivo identidadeDispositivoSessao, IdentidadeDispositivo identidadeDispositivo)
            => Enviar(bus, identidadeDispositivoSessao, identidadeDispositivo, false);

        public static Task<Result<DispositivoAplicando<ParametroTipoAplicacaoPulverizacao>, AvisosDispositivoAplicando>> ObterOuInicializar(
            Bus bus, IdentidadeDispositivo identidadeDispositivoSessao, IdentidadeDispositivo identidadeDispositivo)
            => Enviar(bus, identidadeDispositivoSessao, identidadeDispositivo, true);

        public static Task<AvisosDispositivoAplicando> Alterar(
            Bus bus, IdentidadeDispositivo identidadeDispositivo, DispositivoAplicando<ParametroTipoAplicacaoPulverizacao> dispositivoAplicando)
            => bus.Send(new AlterarDispositivoAplicando<ParametroTipoAplicacaoPulverizacao>(identidadeDispositivo, dispositivoAplicando));

        private static Task<Result<DispositivoAplicando<ParametroTipoAplicacaoPulverizacao>, AvisosDispositivoAplicando>> Enviar(
            Bus bus, IdentidadeDispositivo identidadeDispositivoSessao, IdentidadeDispositivo identidadeDispositivo, bool inicializar)
            => bus.Send(new ObterDispositivoAplicando<ParametroTipoAplicacaoPulverizacao>(
                identidadeDispositivoSessao,
                new IdentidadeDispositivoAplicando(identidadeDispositivo, FabricaIdentidadeTipoAplicacao.Pulverizacao),
                inicializar));
    }
}
