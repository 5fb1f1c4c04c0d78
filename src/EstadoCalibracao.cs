/*
 * Names the states a calibration can be in.
 */
namespace Solribex.Maquina.Controladores.ModeloAplicacao.Pulverizacao;

public enum EstadoCalibracao
{
    /// <summary>
    /// Being zero, this is the value an uninitialized field holds.
    /// </summary>
    NaoInicializado = 0,
    Estabilizando,
    Coletando,
    Finalizado
}
