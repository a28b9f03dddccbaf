// Stand-in for the XNA 4.0 Microsoft.Xna.Framework.Storage namespace, which MonoGame lacks: the
// game's files name it in using directives but use none of its types.
namespace Microsoft.Xna.Framework.Storage
{
}
