/*
 * Holds one compared item: its id, left and right words, which side its kanji are read from, and
 * the count and weight arrays that WordCategorizer scores by cosine similarity.
 */
namespace KanjiConceptorC
{
    public class WordsObject
    {
        public int id;
        public int checkSide;
        public string wordsL;
        public string wordsR;
        /// <summary>
        /// No code in the program sets it.
        /// </summary>
        public double cossimValue;
        public int[] hinAry;
        public int[] gaiAry;
        public double[] tfIDFs;

        public WordsObject()
        {
           
        }

        /// <summary>
        /// Each set call replaces the array with a new zero-filled one of the given length; until
        /// it is called, the array is null.
        /// </summary>
        public void setTF_IDFArray(int num)
        {
            this.tfIDFs = new double[num];
        }
        public void setHinshiArray(int num)
        {
            this.hinAry = new int[num];
        }

        public void setGainenArray(int num)
        {
            this.gaiAry = new int[num];
        }

    }
}
