// Contracts of the maker's embedded boards (flow controllers, H-bridge and transistor outputs):
// plain data written here from this module's callers, not the maker's code.
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SaidasPonteH.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SaidasTransistor.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloFrequencia.ControladoresFluxoIncremental.Dados;
using Solribex.Maquina.Mensagens;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Microcontroladores.Dados;

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloFrequencia.ControladoresFluxoIncremental
{
    public enum AvisosControladorFluxoIncremental
    {
        Nenhum = 0,
        Ok = Nenhum,
        Sucesso = Nenhum,
        Erro_ControlNaoInstanciado
    }

    /// <summary>
    /// Lists the flow controllers of a device, of one microcontroller or, given none, of all.
    /// </summary>
    public sealed class ObterTodosControladoresFluxoIncremental(IdentidadeDispositivo identidadeDispositivo, IdentidadeMicrocontrolador identidadeMicrocontrolador)
        : IRequest<Result<ControladorFluxoIncremental[], AvisosControladorFluxoIncremental>>
    {
        public IdentidadeDispositivo IdentidadeDispositivo { get; } = identidadeDispositivo;
        public IdentidadeMicrocontrolador IdentidadeMicrocontrolador { get; } = identidadeMicrocontrolador;
    }

    /// <summary>
    /// Reads one flow controller. The module always passes both flags as false.
    /// </summary>
    public sealed class ObterControladorFluxoIncremental(IdentidadeDispositivo identidadeDispositivo, IdentidadeComponente identidadeComponente, bool flag1, bool flag2)
        : IRequest<Result<ControladorFluxoIncremental, AvisosControladorFluxoIncremental>>
    {
        public IdentidadeDispositivo IdentidadeDispositivo { get; } = identidadeDispositivo;
        public IdentidadeComponente IdentidadeComponente { get; } = identidadeComponente;
        public bool Flag1 { get; } = flag1;
        public bool Flag2 { get; } = flag2;
    }

    public sealed class ConfigurarControladorFluxoIncremental(IdentidadeDispositivo identidadeDispositivo, IdentidadeComponente identidadeComponente, ConfiguracaoControladorFluxoIncremental configuracao)
        : IRequest<AvisosControladorFluxoIncremental>
    {
        public IdentidadeDispositivo IdentidadeDispositivo { get; } = identidadeDispositivo;
        public IdentidadeComponente IdentidadeComponente { get; } = identidadeComponente;
        public ConfiguracaoControladorFluxoIncremental Configuracao { get; } = configuracao;
    }

    public sealed class AlterarComandoControladorFluxoIncremental(IdentidadeDispositivo identidadeDispositivo, IdentidadeComponente identidadeComponente, ComandoControladorFluxoIncremental comando)
        : IRequest<AvisosControladorFluxoIncremental>
    {
        public IdentidadeDispositivo IdentidadeDispositivo { get; } = identidadeDispositivo;
        public IdentidadeComponente IdentidadeComponente { get; } = identidadeComponente;
        public ComandoControladorFluxoIncremental Comando { get; } = comando;
    }
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloFrequencia.ControladoresFluxoIncremental.Dados
{
    public class ControladorFluxoIncremental
    {
        public IdentidadeComponente Identidade { get; set; }
        public ConfiguracaoControladorFluxoIncremental Configuracao { get; set; }
    }

    /// <summary>
    /// Pulses per litre of the flow meter and the lowest set point. Compared by reference.
    /// </summary>
    public class ConfiguracaoControladorFluxoIncremental
    {
        public float FlowmeterK { get; set; }
        public float LpmSetPointMin { get; set; }

        public ConfiguracaoControladorFluxoIncremental Clone() => (ConfiguracaoControladorFluxoIncremental)MemberwiseClone();
    }

    /// <summary>
    /// A flow set point in litres per minute; the empty command stops the flow.
    /// </summary>
    public class ComandoControladorFluxoIncremental
    {
        public ComandoControladorFluxoIncremental()
        {
        }

        public ComandoControladorFluxoIncremental(float litrosPorMinuto) => LitrosPorMinuto = litrosPorMinuto;

        public float LitrosPorMinuto { get; }
    }

    public sealed record StatusControladorFluxoIncremental(float LitrosPorMinuto, float LitrosPorMinutoFiltrado);
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloFrequencia.ControladoresFluxoIncremental.Eventos
{
    public sealed record StatusControladorFluxoIncrementalAlterado(IdentidadeComponente IdentidadeComponente, StatusControladorFluxoIncremental StatusControladorFluxoIncremental);
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SaidasPonteH
{
    public enum AvisosSaidaPonteH
    {
        Ok = 0,
        SaidaNaoEncontrada
    }

    public sealed class ObterTodasSaidasPonteH(IdentidadeDispositivo identidadeDispositivo, IdentidadeMicrocontrolador identidadeMicrocontrolador)
        : IRequest<Result<SaidaPonteH[], AvisosSaidaPonteH>>
    {
        public IdentidadeDispositivo IdentidadeDispositivo { get; } = identidadeDispositivo;
        public IdentidadeMicrocontrolador IdentidadeMicrocontrolador { get; } = identidadeMicrocontrolador;
    }

    public sealed class AlterarComandoSaidaPonteH(IdentidadeDispositivo identidadeDispositivo, IdentidadeComponente identidadeComponente, ComandoSaidaPonteH comando)
        : IRequest<AvisosSaidaPonteH>
    {
        public IdentidadeDispositivo IdentidadeDispositivo { get; } = identidadeDispositivo;
        public IdentidadeComponente IdentidadeComponente { get; } = identidadeComponente;
        public ComandoSaidaPonteH Comando { get; } = comando;
    }
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SaidasPonteH.Dados
{
    public sealed record SaidaPonteH(IdentidadeComponente Identidade);

    /// <summary>
    /// Power in percent and the direction the H-bridge drives.
    /// </summary>
    public sealed record ComandoSaidaPonteH(int Potencia, bool Horario, bool AntiHorario);
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SaidasTransistor
{
    public enum AvisosSaidaTransistor
    {
        Ok = 0,
        SaidaNaoEncontrada
    }

    public sealed class ObterTodasSaidasTransistor(IdentidadeDispositivo identidadeDispositivo, IdentidadeMicrocontrolador identidadeMicrocontrolador)
        : IRequest<Result<SaidaTransistor[], AvisosSaidaTransistor>>
    {
        public IdentidadeDispositivo IdentidadeDispositivo { get; } = identidadeDispositivo;
        public IdentidadeMicrocontrolador IdentidadeMicrocontrolador { get; } = identidadeMicrocontrolador;
    }

    public sealed class AlterarComandoSaidaTransistor(IdentidadeDispositivo identidadeDispositivo, IdentidadeComponente identidadeComponente, ComandoSaidaTransistor comando)
        : IRequest<AvisosSaidaTransistor>
    {
        public IdentidadeDispositivo IdentidadeDispositivo { get; } = identidadeDispositivo;
        public IdentidadeComponente IdentidadeComponente { get; } = identidadeComponente;
        public ComandoSaidaTransistor Comando { get; } = comando;
    }
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SaidasTransistor.Dados
{
    public sealed record StatusSaidaTransistor(int Potencia);

    public sealed record SaidaTransistor(IdentidadeComponente Identidade, StatusSaidaTransistor Status);

    /// <summary>
    /// Power in percent: 100 on, 0 off.
    /// </summary>
    public sealed record ComandoSaidaTransistor(int Potencia);
}
