namespace EditorCore {
    /// <summary>
    /// No members are defined here.
    /// </summary>
    public class EditorDefines {
    }

}
