/*
 * Formats are numbered from 1, so RTF becomes 5 and MARKDOWN 6.
 */
namespace CheckLib
{
    public enum WORD_FORMAT { TEXT = 1, HTML = 2, LATEX = 3, WORD = 4, RTF, MARKDOWN }
}
