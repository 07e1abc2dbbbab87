/*
 * Namespaces that files import and that hold nothing of their own.
 */
namespace Layesta.Runtime
{
}

namespace Layesta.Utility
{
}

namespace Schwarzer.Audio
{
}
