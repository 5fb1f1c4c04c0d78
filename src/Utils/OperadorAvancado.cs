namespace Solribex.Maquina.Controladores.ModeloAplicacao.Pulverizacao.Utils;

/// <summary>
/// The advanced operator settings: whether the general valve is driven inverted and whether the
/// return line is calibrated.
/// </summary>
public class OperadorAvancado
{
    public bool InverterValvula { get; set; }
    public bool RetornoCalibrado { get; set; }
}
