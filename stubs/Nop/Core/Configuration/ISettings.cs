// Stand-in of the host's settings marker: a class whose properties are stored as Setting rows.
namespace Nop.Core.Configuration;

public interface ISettings
{
}
