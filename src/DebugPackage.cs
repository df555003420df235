/// <summary>
/// Boot modes of AppInit: no package, the packages shipped in streaming assets, or packages
/// downloaded from the server.
/// </summary>
public enum DebugPackage
{
    DebugNoPKG,
    LocalPKG,
    NetworkPKG,
}
