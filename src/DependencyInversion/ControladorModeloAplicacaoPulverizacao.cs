using System.Collections.Generic;
using Solribex.Infraestrutura.Dependency;
using static Solribex.Infraestrutura.Dependency.ImmutableContainerBuilder;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Pulverizacao.DependencyInversion;

/// <summary>
/// Registra controladores e serviços relacionados a aplicação de pulverização no container de injeção.
/// Responsável por registrar implementações de ModeloAplicacaoControladorPulverizacao (Nenhum, PonteH, Transistor, TransistorManual)
/// e os modelos de apresentação para configuração de parâmetros de pulverização.
/// </summary>
public sealed class ControladorModeloAplicacaoPulverizacao : ImmutableContainerBuilder
{
    /// <summary>
    /// Construtor da classe <see cref="ControladorModeloAplicacaoPulverizacao"/>
    /// </summary>
    public ControladorModeloAplicacaoPulverizacao() : base(GetRegistrations())
    {
    }

    /// <summary>
    /// Obtém as registrações de serviços para o container de dependência.
    /// </summary>
    /// <returns>Uma coleção de registrações de serviços.</returns>
    private static IEnumerable<ContainerRegistration> GetRegistrations()
    {
        // Each valve drive variant is registered with its abstractions, so it can be resolved
        // through the interfaces it implements as well as by its concrete type.
        yield return CreateSingleton<ModeloAplicacaoControladorPulverizacaoNenhum>().WithAbstractions();
        yield return CreateSingleton<ModeloAplicacaoControladorPulverizacaoPonteH>().WithAbstractions();
        yield return CreateSingleton<ModeloAplicacaoControladorPulverizacaoTransistor>().WithAbstractions();
        yield return CreateSingleton<ModeloAplicacaoControladorPulverizacaoTransistorManual>().WithAbstractions();
        // Screens registered without abstractions can be resolved only by their concrete type.
        yield return CreateSingleton<ModeloApresentacaoConfiguracaoControladorFluxoIncremental>();
        yield return CreateSingleton<ModeloApresentacaoSimularVelocidade>();
        yield return CreateSingleton<ModeloApresentacaoConfiguracaoDoOperador>();
        yield return CreateSingleton<ModeloApresentacaoConfiguracaoDoOperadorAvancado>();
        yield return CreateSingleton<ModeloApresentacaoConfiguracoesDoFluxometro>();
        yield return CreateSingleton<ModeloApresentacaoTesteDeCalibracao>().WithAbstractions();
        // The configuration screen is closed over the PonteH and Transistor controllers only, so
        // the Nenhum variant gets no configuration screen.
        yield return CreateSingleton<ModeloApresentacaoConfiguracaoPulverizacao<ModeloAplicacaoControladorPulverizacaoPonteH>>();
        yield return CreateSingleton<ModeloApresentacaoConfiguracaoPulverizacao<ModeloAplicacaoControladorPulverizacaoTransistor>>();
        // Transient, unlike the other entries, so each resolution yields a new installation-choice
        // screen instead of a shared instance.
        yield return CreateTransient<ModeloApresentacaoTelaSelecaoInstalacaoPulverizacao>();
    }
}
