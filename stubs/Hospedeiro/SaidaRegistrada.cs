// Part of the host stand-in: the writer the host gives the dialogs and the machine stand-in, which
// keeps what they write so that the example or a test can read it.
using System.Text;

namespace Solribex.Hospedeiro;

public sealed class SaidaRegistrada : TextWriter
{
    private readonly StringBuilder texto = new();
    private int lido;

    public override Encoding Encoding => Encoding.UTF8;

    public override void Write(char value)
    {
        lock (texto) texto.Append(value);
    }

    /// <summary>
    /// Everything written so far.
    /// </summary>
    public override string ToString()
    {
        lock (texto) return texto.ToString();
    }

    /// <summary>
    /// What was written since the last call.
    /// </summary>
    public string Tirar()
    {
        lock (texto)
        {
            var novo = texto.ToString(lido, texto.Length - lido);
            lido = texto.Length;
            return novo;
        }
    }
}
