/*
 * Checks the module's service registrations by resolving them from the Ambiente host's container,
 * and tests the AddRange extension from the Utils namespace. Every screen type must resolve to an
 * instance of exactly that type. Lifetimes are checked for two registrations. Each concrete
 * controller must also be found among the instances enumerated as
 * ModeloAplicacaoControladorPulverizacao.
 */
using Microsoft.Extensions.DependencyInjection;
using Solribex.Maquina.Controladores.ModeloAplicacao.Pulverizacao.Utils;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Pulverizacao.Tests;

public class ModuloTests
{
    [Fact]
    public void CadaRegistroResolveNaComposicaoDoHost()
    {
        using var ambiente = new Ambiente();
        var servicos = ambiente.Host.Servicos;

        foreach (var tela in new[]
        {
            typeof(ModeloApresentacaoConfiguracaoControladorFluxoIncremental),
            typeof(ModeloApresentacaoSimularVelocidade),
            typeof(ModeloApresentacaoConfiguracaoDoOperador),
            typeof(ModeloApresentacaoConfiguracaoDoOperadorAvancado),
            typeof(ModeloApresentacaoConfiguracoesDoFluxometro),
            typeof(ModeloApresentacaoTesteDeCalibracao),
            typeof(ModeloApresentacaoConfiguracaoPulverizacao<ModeloAplicacaoControladorPulverizacaoPonteH>),
            typeof(ModeloApresentacaoConfiguracaoPulverizacao<ModeloAplicacaoControladorPulverizacaoTransistor>),
            typeof(ModeloApresentacaoTelaSelecaoInstalacaoPulverizacao),
        })
        {
            Assert.IsType(tela, servicos.GetRequiredService(tela));
        }

        // Both types give the same object, so asking for the base device screen yields the
        // test-calibration screen.
        Assert.Same(servicos.GetRequiredService<ModeloApresentacaoTesteDeCalibracao>(), servicos.GetRequiredService<ModeloApresentacaoConfiguracaoDispositivoControlando>());
        // Two requests give two objects, so the installation menu is created anew each time.
        Assert.NotSame(servicos.GetRequiredService<ModeloApresentacaoTelaSelecaoInstalacaoPulverizacao>(), servicos.GetRequiredService<ModeloApresentacaoTelaSelecaoInstalacaoPulverizacao>());

        var controladores = servicos.GetServices<ModeloAplicacaoControladorPulverizacao>().ToList();
        foreach (var controlador in new[]
        {
            typeof(ModeloAplicacaoControladorPulverizacaoNenhum),
            typeof(ModeloAplicacaoControladorPulverizacaoPonteH),
            typeof(ModeloAplicacaoControladorPulverizacaoTransistor),
            typeof(ModeloAplicacaoControladorPulverizacaoTransistorManual),
        })
        {
            // Contains compares with equality, so the instance resolved on its own must match one
            // of those returned by enumerating the base type.
            Assert.Contains(servicos.GetRequiredService(controlador), controladores);
        }
    }

    [Fact]
    public void AddRangeAcrescentaEmOrdemEIgnoraFonteNula()
    {
        ICollection<int> destino = [1];

        // Duplicates are kept and the source order is followed: [1] plus [3, 2, 3] gives [1, 3, 2,
        // 3].
        destino.AddRange([3, 2, 3]);
        // A null source must add nothing and must not throw.
        destino.AddRange(null);

        Assert.Equal([1, 3, 2, 3], destino);
    }
}
