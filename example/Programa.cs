// The host's part and no more: composes the module through the host stand-in, opens the
// installation menu for the controller type given (default 1) and lets a person drive the screen
// on top by typing lines; see the README for their syntax.
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Windows.Input;
using Solribex.Hospedeiro;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using Solribex.Maquina.Controladores.ModeloAplicacao.Pulverizacao;
using Solribex.Maquina.Controladores.ModeloAplicacao.Pulverizacao.DependencyInversion;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

var cultura = CultureInfo.InvariantCulture;
// The controller type number comes from the first command-line argument, parsed as a byte with the
// invariant culture. A non-numeric value or one above 255 throws before anything opens.
var tipo = new IdentidadeTipoControlador(FabricaIdentidadeTipoAplicacao.Pulverizacao, byte.Parse(args.FirstOrDefault() ?? "1", cultura));
var saida = new SaidaRegistrada();
using var host = new HospedeiroSimulado(new ControladorModeloAplicacaoPulverizacao(), saida);
// topo is the object that commands act on. topoDaNavegacao remembers the last navigation top that
// was seen, so Topo can tell when it changed.
object topo = null, topoDaNavegacao = null;
Abrir(typeof(ModeloApresentacaoTelaSelecaoInstalacaoPulverizacao));
await Mostrar();

// ReadLine returns null at end of input, which ends the loop.
while (Console.ReadLine() is { } linha)
{
    try
    {
        Executar(linha.Trim());
    }
    catch (Exception erro)
    {
        // Reflection calls wrap errors in TargetInvocationException, so the inner message is
        // shown. The loop carries on after any error.
        Console.WriteLine($"erro: {(erro as TargetInvocationException)?.InnerException?.Message ?? erro.Message}");
    }

    await Mostrar();
}

// The forms are tried in this order: ">Name" opens a type, "path = value" sets a property, and
// "name [argument]" runs a command or a method. Because of this order, a line containing '=' is
// always an assignment.
void Executar(string linha)
{
    if (linha.StartsWith('>'))
    {
        var nome = linha[1..].Trim();
        // Single throws unless exactly one type in that assembly has the given name.
        Abrir(typeof(ControladorModeloAplicacaoPulverizacao).Assembly.GetTypes().Single(t => t.Name == nome));
    }
    else if (linha.Split('=', 2) is [var caminho, var valor])
    {
        var (alvo, nome) = Pai(caminho.Trim());
        var propriedade = alvo.GetType().GetProperty(nome);
        // The value is converted to the property's type; the text "null" sets null.
        propriedade.SetValue(alvo, Converter(valor.Trim(), propriedade.PropertyType));
    }
    else if (linha.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries) is [var nome, .. var resto])
    {
        var topoAtual = Topo();
        // Everything after the first space is one argument, passed to Argumento.
        var argumento = resto is [var texto] ? Argumento(texto) : null;
        // A property holding an ICommand wins over a method of the same name.
        if (topoAtual.GetType().GetProperty(nome)?.GetValue(topoAtual) is ICommand comando)
        {
            comando.Execute(argumento);
        }
        else
        {
            var metodo = topoAtual.GetType().GetMethod(nome);
            // Every parameter receives the same argument, turned back into text and then converted
            // to the parameter's type. With no argument, Convert.ToString gives an empty string,
            // which converts only to string parameters.
            metodo.Invoke(topoAtual, [.. metodo.GetParameters().Select(p => Converter(Convert.ToString(argumento, cultura), p.ParameterType))]);
        }
    }
}

// A screen model is pushed with its input, as the host's menus do; a controller model is shown on top.
void Abrir(Type tipoModelo)
{
    // Walks up the base types until it reaches the closed PresentationModelBase<,>, or runs out of
    // bases.
    var baseDoModelo = tipoModelo.BaseType;
    while (baseDoModelo is not null && !(baseDoModelo.IsGenericType && baseDoModelo.GetGenericTypeDefinition() == typeof(PresentationModelBase<,>)))
    {
        baseDoModelo = baseDoModelo.BaseType;
    }

    if (baseDoModelo is null)
    {
        // A model that is not a screen model is resolved from the host's services and placed on
        // top directly.
        topo = Ligar(host.Servicos.GetService(tipoModelo));
        return;
    }

    // The controller type identity is used as input when the model expects one. Any other input
    // type gets a new instance from its parameterless constructor.
    var entrada = baseDoModelo.GenericTypeArguments[0] == typeof(IdentidadeTipoControlador) ? tipo : Activator.CreateInstance(baseDoModelo.GenericTypeArguments[0]);
    typeof(HospedeiroSimulado).GetMethod(nameof(HospedeiroSimulado.Abrir))
        .MakeGenericMethod([tipoModelo, .. baseDoModelo.GenericTypeArguments])
        .Invoke(host, [entrada]);
}

// The top follows the navigation stack whenever it changes; an opened controller model stays on top until then.
object Topo()
{
    var navegacao = host.Navegacao.Top;
    // The tops are compared by reference; a changed top replaces any controller model that was
    // opened on top.
    if (navegacao != topoDaNavegacao)
    {
        topo = topoDaNavegacao = Ligar(navegacao);
    }

    return topo;
}

// As a view would, each popup command the model leaves to its view writes a line.
object Ligar(object modelo)
{
    foreach (var popup in modelo?.GetType().GetProperties().Where(p => p.Name.StartsWith("ShowPopup") && p.CanWrite && p.PropertyType == typeof(ICommand)) ?? [])
    {
        // foreach gives each pass its own popup variable, so every command writes its own property
        // name.
        popup.SetValue(modelo, new SynchronizedCommand(() => saida.WriteLine($"popup: {popup.Name}")));
    }

    return modelo;
}

object Argumento(string texto)
    => bool.TryParse(texto, out var logico) ? logico : float.TryParse(texto, NumberStyles.Float, cultura, out var numero) ? numero : Ler(Topo(), texto);

(object Alvo, string Nome) Pai(string caminho)
{
    var ponto = caminho.LastIndexOf('.');
    // Given "a.b.c", the target is what "a.b" reads to and the name is "c". A path with no dot
    // names a property of the top itself.
    return ponto < 0 ? (Topo(), caminho) : (Ler(Topo(), caminho[..ponto]), caminho[(ponto + 1)..]);
}

object Ler(object alvo, string caminho)
{
    foreach (var parte in caminho.Split('.'))
    {
        var nome = parte.Split('[')[0];
        alvo = alvo.GetType().GetProperty(nome).GetValue(alvo);
        if (parte.Contains('['))
        {
            // "Itens[2]" reads Itens and then takes its third element by enumerating it.
            alvo = ((IEnumerable)alvo).Cast<object>().ElementAt(int.Parse(parte.Split('[', ']')[1], cultura));
        }
    }

    return alvo;
}

object Converter(string texto, Type tipoDestino)
{
    // Nullable types are unwrapped, so "3" converts for a float? property.
    tipoDestino = Nullable.GetUnderlyingType(tipoDestino) ?? tipoDestino;
    return texto is null or "null" ? null : Convert.ChangeType(texto, tipoDestino, cultura);
}

async Task Mostrar()
{
    await Task.Delay(400);
    Console.Write(saida.Tirar());
    var modelo = Topo();
    if (modelo is null)
    {
        Console.WriteLine("(nenhuma tela)");
        return;
    }

    Console.WriteLine($"[{modelo.GetType().Name}]");
    foreach (var propriedade in modelo.GetType().GetProperties())
    {
        // Indexers are shown as null, because reading one needs arguments.
        var valor = propriedade.GetIndexParameters().Length == 0 ? propriedade.GetValue(modelo) : null;
        if (typeof(ICommand).IsAssignableFrom(propriedade.PropertyType))
        {
            continue;
        }

        if (Simples(valor))
        {
            Console.WriteLine($"  {propriedade.Name} = {Texto(valor)}");
        }
        else if (valor is IList lista)
        {
            Console.WriteLine($"  {propriedade.Name} = [{string.Join("; ", lista.Cast<object>().Select(Item))}]");
        }
        else
        {
            Console.WriteLine($"  {propriedade.Name} = {{{Item(valor)}}}");
        }
    }

    Console.WriteLine("  comandos: " + string.Join(", ", modelo.GetType().GetProperties().Where(p => typeof(ICommand).IsAssignableFrom(p.PropertyType)).Select(p => p.Name)));
}

string Item(object item) => Simples(item)
    ? Texto(item)
    : string.Join(" ", item.GetType().GetProperties().Where(p => Simples(p.GetValue(item))).Select(p => $"{p.Name}={Texto(p.GetValue(item))}"));

// decimal is not a primitive type, so a decimal value is not treated as simple.
bool Simples(object valor) => valor is null or string or bool or Enum || valor.GetType().IsPrimitive;

string Texto(object valor) => valor is null ? "null" : Convert.ToString(valor, cultura);
