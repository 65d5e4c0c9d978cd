/// <summary>
/// Progress callbacks, one for a cube mapper's total percentage and one for per-frame progress;
/// both return int.
/// </summary>
public delegate int CubeMapperProgressCallbackDelegate(float TotalPercentage);

public delegate int ProgressCallbackDelegate(ulong User, uint CurrentFrame, uint TotalFrames);
