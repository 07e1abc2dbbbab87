/*
 * Ways a level's content can be loaded, from asset bundles to built-in data.
 */
namespace Layesta.Model
{
    public enum LoadMethodCode
    {
        AssetBundle,
        LayestaLevel,
        SeperateFiles,
        BuiltIn,
    }
}
