namespace KanjiConceptorC
{
    /// <summary>
    /// Plain data holder with public fields and no validation.
    /// </summary>
    public class KanjiGroup
    {
        public string kanjicsv;     // All the kanji for this entry, comma-separated.
        public int hinshiNum;
        public int gainenNum;
        public int id;
    }
}
