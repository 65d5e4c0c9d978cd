/// <summary>
/// The player of a VRS background scene, loaded by VRSBuilder.
/// </summary>
public interface IVrsPlayer
{
    void Load();
}
