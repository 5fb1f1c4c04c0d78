// Stand-in of the machine behind the bus: not the real controller service, device registry or
// embedded boards, but one plain in-memory machine that answers each request the module sends from
// its public state, publishes the events the module subscribes to, and writes one line for each
// command it carries out.
using System.Collections.Concurrent;
using System.Globalization;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.ComponentesTeorico;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloPulverizacao.TiposAplicacao;
using Solribex.Maquina.Controladores.Mensagens.Controladores;
using Solribex.Maquina.Controladores.Mensagens.Pulverizacao.ControlandoPulverizacaoPonteH;
using Solribex.Maquina.Controladores.Mensagens.Pulverizacao.ControlandoPulverizacaoTransistor;
using Solribex.Maquina.Controladores.Mensagens.Pulverizacao.ControlandoPulverizacaoTransistorManual;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SaidasPonteH;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SaidasPonteH.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SaidasTransistor;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SaidasTransistor.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloFrequencia.ControladoresFluxoIncremental;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloFrequencia.ControladoresFluxoIncremental.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloFrequencia.ControladoresFluxoIncremental.Eventos;
using Solribex.Maquina.Mensagens;
using Solribex.Maquina.Mensagens.ModuloControlador.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosAplicando;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosAplicando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.Indicadores.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.Sensores.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposAplicacao.Dados.Parametros;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Microcontroladores.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDeTrabalho;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDeTrabalho.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDeTrabalho.Eventos;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados;

namespace Solribex.Maquina.Simulada;

/// <summary>
/// A flow controller board: its configuration and the set point it was last commanded.
/// </summary>
public sealed class ControladorFluxoSimulado
{
    public ConfiguracaoControladorFluxoIncremental Configuracao { get; set; }
    public float SetPoint { get; set; }
}

public sealed class MaquinaSimulada : IDisposable
{
    private static readonly IdentidadeMicrocontrolador Microcontrolador = new(1);
    private readonly Bus bus;
    private readonly TextWriter saida;
    private readonly Timer relogio;

    /// <summary>
    /// Lays out the default machine: an open device session, the current work session, two flow
    /// controllers, eight H-bridge and eight transistor outputs; then answers on the bus and starts
    /// publishing the flow controllers' status every 250 ms.
    /// </summary>
    public MaquinaSimulada(Bus bus, TextWriter saida)
    {
        this.bus = bus;
        this.saida = saida;
        SessaoAtual = new SessaoDeTrabalho(new IdentidadeSessaoDeTrabalho(Dispositivo, 1), new IdentidadeTrabalhoPorAplicacao(1), new ColecaoValorIndicador([]));
        SessoesDeTrabalho.Add(SessaoAtual);
        ControladoresFluxo[new IdentidadeComponente(Microcontrolador, 1)] = new() { Configuracao = new() { FlowmeterK = 600, LpmSetPointMin = 1 } };
        ControladoresFluxo[new IdentidadeComponente(Microcontrolador, 2)] = new() { Configuracao = new() { FlowmeterK = 650, LpmSetPointMin = 2 } };
        for (var i = 1; i <= 8; i++)
        {
            SaidasPonteH[new IdentidadeComponente(Microcontrolador, 10 + i)] = null;
            SaidasTransistor[new IdentidadeComponente(Microcontrolador, 20 + i)] = 0;
        }

        RegistrarRegistro();
        RegistrarEmbarcado();
        RegistrarControlador<AvisosPulverizacaoPonteH, ComandoPulverizacaoPonteH>();
        RegistrarControlador<AvisosPulverizacaoTransistor, ComandoPulverizacaoTransistor>();
        RegistrarControlador<AvisosPulverizacaoTransistorManual, ComandoPulverizacaoTransistorManual>();
        relogio = new Timer(_ => _ = PublicarStatusFluxo(), null, 250, 250);
    }

    public IdentidadeDispositivo Dispositivo { get; } = new(1);

    public bool SessaoAberta { get; set; } = true;

    public SessaoDeTrabalho SessaoAtual { get; set; }

    public List<SessaoDeTrabalho> SessoesDeTrabalho { get; } = [];

    public ConcurrentDictionary<IdentidadeDispositivoControlando, DispositivoControlando<ParametroTipoAplicacaoPulverizacao>> DispositivosControlando { get; } = [];

    public ConcurrentDictionary<IdentidadeDispositivoAplicando, DispositivoAplicando<ParametroTipoAplicacaoPulverizacao>> DispositivosAplicando { get; } = [];

    public ConcurrentDictionary<IdentidadeComponente, ControladorFluxoSimulado> ControladoresFluxo { get; } = [];

    /// <summary>
    /// Each H-bridge output with the last command it carried out (null before the first).
    /// </summary>
    public ConcurrentDictionary<IdentidadeComponente, ComandoSaidaPonteH> SaidasPonteH { get; } = [];

    /// <summary>
    /// Each transistor output with its power in percent.
    /// </summary>
    public ConcurrentDictionary<IdentidadeComponente, int> SaidasTransistor { get; } = [];

    /// <summary>
    /// The state of each initialised controller type; its configuration is read from the registry.
    /// </summary>
    public ConcurrentDictionary<IdentidadeTipoControlador, StatusControlador> Controladores { get; } = [];

    /// <summary>
    /// Reports the controller's current state, as the machine does when its speed, sensors or
    /// sections change.
    /// </summary>
    public Task PublicarControlador(IdentidadeTipoControlador tipo) => bus.Publish(new ControladorAtualizado(Fotografar(tipo)));

    /// <summary>
    /// Reports the current work session, as the machine does when its indicators change.
    /// </summary>
    public Task PublicarSessaoDeTrabalho() => bus.Publish(new SessaoDeTrabalhoAlterada(SessaoAtual));

    public void Dispose() => relogio.Dispose();

    private void RegistrarRegistro()
    {
        Responder<ObterSessaoDoDispositivo, Result<SessaoDoDispositivo, AvisosSessaoDoDispositivo>>(_ =>
            SessaoAberta ? new SessaoDoDispositivo(new IdentidadeSessaoDoDispositivo(Dispositivo)) : AvisosSessaoDoDispositivo.SessaoFechada);

        Responder<ObterTodasSessoesDeTrabalhoPorTrabalhoPorAplicacao, Result<Pagina<SessaoDeTrabalho>, AvisosSessaoDeTrabalho>>(r =>
        {
            var sessoes = SessoesDeTrabalho
                .Where(s => s.Identidade.IdentidadeDispositivo == r.IdentidadeDispositivo && s.IdentidadeTrabalhoPorAplicacaoApontado == r.IdentidadeTrabalhoPorAplicacao)
                .ToList();
            return sessoes.Count == 0
                ? AvisosSessaoDeTrabalho.TrabalhoNaoEncontrado
                : new Pagina<SessaoDeTrabalho>([.. sessoes.Skip(r.Pagina * r.TamanhoPagina).Take(r.TamanhoPagina)]);
        });

        Responder<ObterDispositivoControlando<ParametroTipoAplicacaoPulverizacao>, Result<DispositivoControlando<ParametroTipoAplicacaoPulverizacao>, AvisosDispositivoControlando>>(r =>
        {
            if (!DispositivosControlando.TryGetValue(r.Identidade, out var dispositivo))
            {
                if (r.LargurasSecoes is null || r.Identidade.IdentidadeDispositivo != Dispositivo)
                {
                    return AvisosDispositivoControlando.DispositivoNaoEncontrado;
                }

                dispositivo = DispositivosControlando[r.Identidade] = new()
                {
                    Identidade = r.Identidade,
                    Secoes = [.. r.LargurasSecoes.Select(largura => new SecaoDispositivoControlando { Largura = largura })],
                    Parametros = new()
                };
                Escrever($"registro: dispositivo controlando do tipo {r.Identidade.IdentidadeTipoControlador.Valor} criado com {r.LargurasSecoes.Count} seções");
            }

            return Copiar(dispositivo);
        });

        Responder<AlterarDispositivoControlando<ParametroTipoAplicacaoPulverizacao>, AvisosDispositivoControlando>(async r =>
        {
            var identidade = r.DispositivoControlando.Identidade;
            if (!DispositivosControlando.ContainsKey(identidade))
            {
                return AvisosDispositivoControlando.DispositivoNaoEncontrado;
            }

            var dispositivo = DispositivosControlando[identidade] = Copiar(r.DispositivoControlando);
            Escrever($"registro: dispositivo controlando do tipo {identidade.IdentidadeTipoControlador.Valor} alterado: {Descrever(dispositivo.Parametros)}");
            await bus.Publish(new DispositivoControlandoAtualizado(Copiar(dispositivo), new ColecaoParametroTipoAplicacao(dispositivo.Parametros.ListarParametros())));
            return AvisosDispositivoControlando.Ok;
        });

        Responder<ObterDispositivoAplicando<ParametroTipoAplicacaoPulverizacao>, Result<DispositivoAplicando<ParametroTipoAplicacaoPulverizacao>, AvisosDispositivoAplicando>>(r =>
        {
            if (!DispositivosAplicando.TryGetValue(r.Identidade, out var dispositivo))
            {
                if (!r.Inicializar || r.Identidade.IdentidadeDispositivo != Dispositivo)
                {
                    return AvisosDispositivoAplicando.DispositivoNaoEncontrado;
                }

                dispositivo = DispositivosAplicando[r.Identidade] = new() { Identidade = r.Identidade, Parametros = new() };
                Escrever("registro: dispositivo aplicando criado");
            }

            return Copiar(dispositivo);
        });

        Responder<AlterarDispositivoAplicando<ParametroTipoAplicacaoPulverizacao>, AvisosDispositivoAplicando>(async r =>
        {
            var identidade = r.DispositivoAplicando.Identidade;
            if (!DispositivosAplicando.ContainsKey(identidade))
            {
                return AvisosDispositivoAplicando.DispositivoNaoEncontrado;
            }

            var dispositivo = DispositivosAplicando[identidade] = Copiar(r.DispositivoAplicando);
            Escrever($"registro: dispositivo aplicando alterado: {dispositivo.ColecaoMetaIndicador.ListaMetas.Count} metas de indicador, "
                + $"{dispositivo.ColecaoMetaSensor.ListaMetas.Count} de sensor, {dispositivo.ColecaoMetaAlarme.ListaMetas.Count} de alarme");
            await bus.Publish(new DispositivoAplicandoAtualizado(Copiar(dispositivo)));
            return AvisosDispositivoAplicando.Ok;
        });
    }

    private void RegistrarEmbarcado()
    {
        Responder<ObterTodosControladoresFluxoIncremental, Result<ControladorFluxoIncremental[], AvisosControladorFluxoIncremental>>(r =>
            r.IdentidadeDispositivo != Dispositivo
                ? AvisosControladorFluxoIncremental.Erro_ControlNaoInstanciado
                : ControladoresFluxo
                    .Where(c => r.IdentidadeMicrocontrolador is null || c.Key.IdentidadeMicrocontrolador == r.IdentidadeMicrocontrolador)
                    .Select(c => new ControladorFluxoIncremental { Identidade = c.Key, Configuracao = c.Value.Configuracao.Clone() })
                    .ToArray());

        Responder<ObterControladorFluxoIncremental, Result<ControladorFluxoIncremental, AvisosControladorFluxoIncremental>>(r =>
            r.IdentidadeDispositivo == Dispositivo && ControladoresFluxo.TryGetValue(r.IdentidadeComponente, out var controlador)
                ? new ControladorFluxoIncremental { Identidade = r.IdentidadeComponente, Configuracao = controlador.Configuracao.Clone() }
                : AvisosControladorFluxoIncremental.Erro_ControlNaoInstanciado);

        Responder<ConfigurarControladorFluxoIncremental, AvisosControladorFluxoIncremental>(r =>
        {
            if (r.IdentidadeDispositivo != Dispositivo || !ControladoresFluxo.TryGetValue(r.IdentidadeComponente, out var controlador))
            {
                return AvisosControladorFluxoIncremental.Erro_ControlNaoInstanciado;
            }

            controlador.Configuracao = r.Configuracao.Clone();
            Escrever($"controlador de fluxo {r.IdentidadeComponente.Valor} configurado: K {Numero(r.Configuracao.FlowmeterK)} pulsos/L, mínimo {Numero(r.Configuracao.LpmSetPointMin)} L/min");
            return AvisosControladorFluxoIncremental.Nenhum;
        });

        Responder<AlterarComandoControladorFluxoIncremental, AvisosControladorFluxoIncremental>(r =>
        {
            if (r.IdentidadeDispositivo != Dispositivo || !ControladoresFluxo.TryGetValue(r.IdentidadeComponente, out var controlador))
            {
                return AvisosControladorFluxoIncremental.Erro_ControlNaoInstanciado;
            }

            controlador.SetPoint = r.Comando.LitrosPorMinuto;
            Escrever($"controlador de fluxo {r.IdentidadeComponente.Valor}: {Numero(controlador.SetPoint)} L/min");
            return AvisosControladorFluxoIncremental.Nenhum;
        });

        Responder<ObterTodasSaidasPonteH, Result<SaidaPonteH[], AvisosSaidaPonteH>>(r =>
            r.IdentidadeDispositivo != Dispositivo
                ? AvisosSaidaPonteH.SaidaNaoEncontrada
                : SaidasPonteH.Keys.Select(identidade => new SaidaPonteH(identidade)).ToArray());

        Responder<AlterarComandoSaidaPonteH, AvisosSaidaPonteH>(r =>
        {
            if (r.IdentidadeDispositivo != Dispositivo || r.IdentidadeComponente is null || !SaidasPonteH.ContainsKey(r.IdentidadeComponente))
            {
                return AvisosSaidaPonteH.SaidaNaoEncontrada;
            }

            SaidasPonteH[r.IdentidadeComponente] = r.Comando;
            Escrever($"ponte H {r.IdentidadeComponente.Valor}: potência {r.Comando.Potencia}%, horário {r.Comando.Horario}, anti-horário {r.Comando.AntiHorario}");
            return AvisosSaidaPonteH.Ok;
        });

        Responder<ObterTodasSaidasTransistor, Result<SaidaTransistor[], AvisosSaidaTransistor>>(r =>
            r.IdentidadeDispositivo != Dispositivo
                ? AvisosSaidaTransistor.SaidaNaoEncontrada
                : SaidasTransistor.Select(s => new SaidaTransistor(s.Key, new StatusSaidaTransistor(s.Value))).ToArray());

        Responder<AlterarComandoSaidaTransistor, AvisosSaidaTransistor>(r =>
        {
            if (r.IdentidadeDispositivo != Dispositivo || r.IdentidadeComponente is null || !SaidasTransistor.ContainsKey(r.IdentidadeComponente))
            {
                return AvisosSaidaTransistor.SaidaNaoEncontrada;
            }

            SaidasTransistor[r.IdentidadeComponente] = r.Comando.Potencia;
            Escrever($"transistor {r.IdentidadeComponente.Valor}: potência {r.Comando.Potencia}%");
            return AvisosSaidaTransistor.Ok;
        });

        Responder<ComandoPulverizacaoLitroTransistorManual, AvisosPulverizacaoTransistorManual>(r =>
        {
            if (r.IdentidadeDispositivo != Dispositivo)
            {
                return AvisosPulverizacaoTransistorManual.DispositivoNaoEncontrado;
            }

            // This stub only writes the manual command out and answers Ok for the right device. No
            // entry in SaidasTransistor changes, and nothing waits for the given time.
            Escrever($"transistor manual: potência {Numero(r.Potencia)}%, horário {r.Horario}, anti-horário {r.AntiHorario}, {r.Tempo} s");
            return AvisosPulverizacaoTransistorManual.Ok;
        });
    }

    /// <summary>
    /// The controller service's answers for one controller type's warnings and commands.
    /// </summary>
    private void RegistrarControlador<TAvisos, TComando>() where TAvisos : struct, Enum
    {
        Responder<InicializarControlador<TAvisos>, Result<Controlador, TAvisos>>(r =>
        {
            var tipo = r.IdentidadeTipoControlador;
            if (r.IdentidadeDispositivo != Dispositivo
                || !DispositivosControlando.TryGetValue(new(Dispositivo, tipo), out var controlando)
                || !DispositivosAplicando.ContainsKey(new(Dispositivo, tipo.IdentidadeTipoAplicacao)))
            {
                return Enum.Parse<TAvisos>("DispositivoNaoEncontrado");
            }

            // This stub starts every initialised controller at speed 0, with one pressure sensor
            // reading 0 and every section off and unlocked. Nothing in this class changes the
            // speed or the sensor value afterwards, so those values stay as set here unless a test
            // writes to Controladores directly.
            Controladores[tipo] = new StatusControlador
            {
                Velocidade = 0,
                Sensores = [new ValorSensor("Pressao", 0)],
                Secoes = [.. controlando.Secoes.Select((secao, i) => new ConfiguracaoSecao((LocalControlador)(i + 1), secao.Largura, (i + 1).ToString(CultureInfo.InvariantCulture), false, false))]
            };
            Escrever($"controlador do tipo {tipo.Valor} inicializado");
            return Fotografar(tipo);
        });

        Responder<FinalizarControlador<TAvisos>, TAvisos>(r => Executar(r, "finalizado", () => Controladores.TryRemove(r.IdentidadeTipoControlador, out _)));

        Responder<AlterarStatusControlador<TAvisos>, TAvisos>(async r =>
        {
            var aviso = Executar(r, $"status {r.Status}", () => Controladores[r.IdentidadeTipoControlador].Status = r.Status);
            return await Publicado(aviso, r);
        });

        Responder<AlterarStatusSecaoControlador<TAvisos>, TAvisos>(async r =>
        {
            var secao = Controladores.TryGetValue(r.IdentidadeTipoControlador, out var status) ? status.Secoes.FirstOrDefault(s => s.Nome == r.Secao.Nome) : null;
            if (status is not null && secao is null)
            {
                return Enum.Parse<TAvisos>("SecaoNaoEncontrada");
            }

            var aviso = Executar(r, $"seção {r.Secao.Nome} {r.Secao.Status}", () => secao.Status = r.Secao.Status);
            return await Publicado(aviso, r);
        });

        Responder<AlterarParametrosControlador<TAvisos>, TAvisos>(r => Executar(r, $"parâmetros {Descrever(r.ColecaoParametros.ListaParametros)}", () =>
            DispositivosControlando[new(Dispositivo, r.IdentidadeTipoControlador)].Parametros.SubstituirValores(r.ColecaoParametros.ListaParametros, false)));

        // These six requests only check that the device and controller match and that the
        // controller is initialised, then write a line. This stub keeps no section-cut, contour or
        // guidance-line state for them and publishes no update.
        Responder<AlterarCorteSecaoControlador<TAvisos>, TAvisos>(r => Executar(r, "corte de seção"));
        Responder<AlterarContornoControlador<TAvisos>, TAvisos>(r => Executar(r, "contorno"));
        Responder<AlterarLinhaControlador<TAvisos>, TAvisos>(r => Executar(r, "linha"));
        Responder<AlterarRetaControlador<TAvisos>, TAvisos>(r => Executar(r, "reta"));
        Responder<PausarLinhaControlador<TAvisos>, TAvisos>(r => Executar(r, "linha pausada"));
        Responder<CancelarLinhaControlador<TAvisos>, TAvisos>(r => Executar(r, "linha cancelada"));

        Responder<AlterarComandoControlador<TComando>, AvisosControlador>(async r =>
        {
            var tipo = r.IdentidadeTipoControlador;
            if (r.IdentidadeDispositivo != Dispositivo || !Controladores.ContainsKey(tipo))
            {
                return AvisosControlador.ControladorNaoInicializado;
            }

            Escrever($"controlador do tipo {tipo.Valor}: comando {typeof(TComando).Name}");
            // This stub does not carry out the command. It only checks that the controller is
            // initialised, writes the command type's name, and publishes the same command back
            // unchanged as an update.
            await bus.Publish(new ComandoControladorAtualizado<TComando>(new IdentidadeControlador(Dispositivo, tipo), r.Comando));
            return AvisosControlador.Ok;
        });

        Responder<CarregarTrabalhoControlador, Result<SessaoDeTrabalho, AvisosControlador>>(r =>
        {
            if (r.IdentidadeDispositivo != Dispositivo || !Controladores.ContainsKey(r.IdentidadeTipoControlador))
            {
                return AvisosControlador.ControladorNaoInicializado;
            }

            Escrever($"controlador do tipo {r.IdentidadeTipoControlador.Valor}: trabalho {SessaoAtual.IdentidadeTrabalhoPorAplicacaoApontado.Valor} carregado");
            return SessaoAtual;
        });
    }

    /// <summary>
    /// Carries out a request on an initialised controller and writes it out.
    /// </summary>
    private TAvisos Executar<TAvisos>(RequisicaoControlador<TAvisos> requisicao, string descricao, Action alterar = null) where TAvisos : struct, Enum
    {
        var tipo = requisicao.IdentidadeTipoControlador;
        if (requisicao.IdentidadeDispositivo != Dispositivo || !Controladores.ContainsKey(tipo))
        {
            return Enum.Parse<TAvisos>("ControladorNaoInicializado");
        }

        alterar?.Invoke();
        Escrever($"controlador do tipo {tipo.Valor}: {descricao}");
        return default;
    }

    /// <summary>
    /// After a successful change, publishes the controller's new state before answering.
    /// </summary>
    private async Task<TAvisos> Publicado<TAvisos>(TAvisos aviso, RequisicaoControlador<TAvisos> requisicao) where TAvisos : struct, Enum
    {
        if (EqualityComparer<TAvisos>.Default.Equals(aviso, default))
        {
            await PublicarControlador(requisicao.IdentidadeTipoControlador);
        }

        return aviso;
    }

    /// <summary>
    /// The controller as the service reports it: its state, with the configuration read from the
    /// registry and the current work session.
    /// </summary>
    private Controlador Fotografar(IdentidadeTipoControlador tipo)
    {
        var status = Controladores[tipo];
        var controlando = DispositivosControlando[new(Dispositivo, tipo)];
        var aplicando = DispositivosAplicando[new(Dispositivo, tipo.IdentidadeTipoAplicacao)];
        return new Controlador
        {
            Identidade = new IdentidadeControlador(Dispositivo, tipo),
            ConfiguracaoControlador = new ConfiguracaoControlador
            {
                ColecaoMetaIndicador = aplicando.ColecaoMetaIndicador,
                ColecaoMetaSensor = aplicando.ColecaoMetaSensor,
                ColecaoMetaAlarme = aplicando.ColecaoMetaAlarme,
                SessaoDeTrabalho = SessaoAtual,
                ColecaoParametros = new ColecaoParametroTipoAplicacao(controlando.Parametros.ListarParametros())
            },
            StatusControlador = new StatusControlador
            {
                Status = status.Status,
                Velocidade = status.Velocidade,
                Sensores = status.Sensores,
                Secoes = [.. status.Secoes.Select(s => new ConfiguracaoSecao(s.LocalControlador, s.Largura, s.Nome, s.Status, s.Travada))]
            }
        };
    }

    private async Task PublicarStatusFluxo()
    {
        foreach (var (identidade, controlador) in ControladoresFluxo)
        {
            // This stub sends the last commanded set point as both values of the status. The flow
            // it reports therefore always equals what was last commanded, which is 0 until the
            // first command, with no separate measured flow that could differ from it.
            await bus.Publish(new StatusControladorFluxoIncrementalAlterado(identidade, new StatusControladorFluxoIncremental(controlador.SetPoint, controlador.SetPoint)));
        }
    }

    private void Responder<TRequisicao, TResposta>(Func<TRequisicao, Task<TResposta>> responder) where TRequisicao : IRequest<TResposta>
        => bus.RegisterRequestHandler<TRequisicao, TResposta>((requisicao, _) => responder(requisicao));

    private void Responder<TRequisicao, TResposta>(Func<TRequisicao, TResposta> responder) where TRequisicao : IRequest<TResposta>
        => Responder<TRequisicao, TResposta>(requisicao => Task.FromResult(responder(requisicao)));

    private static DispositivoControlando<ParametroTipoAplicacaoPulverizacao> Copiar(DispositivoControlando<ParametroTipoAplicacaoPulverizacao> dispositivo) => new()
    {
        Identidade = dispositivo.Identidade,
        ComponenteTeorico1 = new() { IdentidadeComponente = dispositivo.ComponenteTeorico1.IdentidadeComponente },
        ComponenteTeorico2 = new() { IdentidadeComponente = dispositivo.ComponenteTeorico2.IdentidadeComponente },
        ComponenteMagneto1 = new() { IdentidadeComponente = dispositivo.ComponenteMagneto1.IdentidadeComponente },
        ComponenteMagneto2 = new() { IdentidadeComponente = dispositivo.ComponenteMagneto2.IdentidadeComponente },
        Secoes = [.. dispositivo.Secoes.Select(s => new SecaoDispositivoControlando { ComponenteTeorico0 = new() { IdentidadeComponente = s.ComponenteTeorico0.IdentidadeComponente }, Largura = s.Largura })],
        Parametros = dispositivo.Parametros.Clone()
    };

    private static DispositivoAplicando<ParametroTipoAplicacaoPulverizacao> Copiar(DispositivoAplicando<ParametroTipoAplicacaoPulverizacao> dispositivo) => new()
    {
        Identidade = dispositivo.Identidade,
        ColecaoMetaIndicador = dispositivo.ColecaoMetaIndicador,
        ColecaoMetaSensor = dispositivo.ColecaoMetaSensor,
        ColecaoMetaAlarme = dispositivo.ColecaoMetaAlarme,
        Parametros = dispositivo.Parametros.Clone()
    };

    private static string Descrever(ParametroTipoAplicacaoPulverizacao parametros) => Descrever(parametros.ListarParametros());

    private static string Descrever(IEnumerable<ParametroTipoAplicacao> parametros)
        => string.Join(", ", parametros.Where(p => p.Valor is not null).Select(p => $"{p.Nome}={Convert.ToString(p.Valor, CultureInfo.InvariantCulture)}"));

    private static string Numero(float valor) => valor.ToString(CultureInfo.InvariantCulture);

    private void Escrever(string linha) => saida.WriteLine("maquina: " + linha);
}
