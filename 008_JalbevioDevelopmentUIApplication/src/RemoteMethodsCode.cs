namespace Jalbevio.Development.UIApplication
{
    /// <summary>
    /// Requests from the remote side that a dialog takes as UI events (cast to UIEventCode): cancel
    /// the factory reset, and the head change is done. No file gives their numbers; these lie above
    /// every UIEventCode so they never meet another case label.
    /// </summary>
    public enum RemoteMethodsCode
    {
        CANCELFACTORYRESET = 2000,
        HEADCHANGEDONE = 2001
    }
}
