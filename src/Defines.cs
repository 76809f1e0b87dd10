/// <summary>
/// Holds the module name as a compile-time constant shared across the module.
/// </summary>
internal struct Defines
{
    public const string ModuleName = "DMMS";
}
