// Stand-in of the host's exception type for errors the host or a plug-in raises on purpose.
namespace Nop.Core;

public class NopException : Exception
{
    public NopException()
    {
    }

    public NopException(string message) : base(message)
    {
    }

    public NopException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
