/*
 * Parameterless callback types for an operation forward, its reverse, and setting text.
 */
namespace Layesta.Editor
{
    public delegate void OperationForward();
    public delegate void OperationReverse();
    public delegate void SetTextDelegate();
}
