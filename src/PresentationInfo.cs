using System;

/// <summary>
/// The live presentation a presenter announces to second screens: the experience shown and the
/// port the presenter serves it on. Sent as exguid and pp in start and stop messages.
/// </summary>
public class PresentationInfo
{
    public Guid ExperienceID;
    public Int16 PresenterPort;

    public PresentationInfo()
    {
    }

    public PresentationInfo(Guid experienceID, int presenterPort)
    {
        ExperienceID = experienceID;
        PresenterPort = (Int16)presenterPort;
    }
}
