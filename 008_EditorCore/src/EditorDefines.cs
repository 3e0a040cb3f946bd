namespace EditorCore {
    /// <summary>
    /// No members are defined here.
    /// </summary>
    public class EditorDefines {
    }

    /// <summary>
    /// The three editor kinds; the other names are aliases that callers use for the same kind.
    /// </summary>
    public enum EditorType {
        Text,
        Rich,
        Hex,
        PlainText = Text,
        PlainTextEditor = Text,
        RichText = Rich,
        HexEditor = Hex,
        HexViewer = Hex,
    }

    public enum LineEnding {
        LF,
        CRLF,
        CR,
        Unix = LF,
        Windows = CRLF,
    }

}
