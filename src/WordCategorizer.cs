/*
 * Scores word items against dictionary entries by the cosine similarity of their kanji-concept
 * vectors and reports the entries whose score falls inside a range, as tab-separated text. Callers
 * first inject the lists, the TextOpe helper, output settings, BackgroundWorker and
 * DoWorkEventArgs through the setters, then call setWordsObjectFromTextBox. That method turns
 * pasted text into screen items, then scores each screen item and then each search item against
 * every dictionary entry. Each item yields a header row and one row per matching entry, with
 * optional statistics rows after each. Rows go to gBuffer, read through getSearchResult, or to the
 * injected StreamWriter in file mode.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace KanjiConceptorC
{
    public class WordCategorizer : MFormInf
    {
        /// <summary>
        /// Provides collectKanjis for the same-kanji filter and fills the screen items through
        /// setGainenHindoToArray in concept mode; it must be set before a run.
        /// </summary>
        private TextOpe tope;
        /// <summary>
        /// KanjiGroup.hinshiNum and gainenNum index hinList and gaiList. Position i in kanGrpList
        /// matches index i of every gaiAry, which is how addStatisticsInfo maps a nonzero count
        /// back to its kanji group.
        /// </summary>
        private List<string> hinList;
        private List<string> gaiList;
        private List<KanjiGroup> kanGrpList;
        /// <summary>
        /// Dictionary entries that every query item is scored against; its Count is printed in the
        /// report header.
        /// </summary>
        private List<WordsObject> wordsList;
        /// <summary>
        /// Items parsed from the pasted text; cleared and rebuilt on each run, with ids starting at
        /// 1.
        /// </summary>
        private List<WordsObject> woList = new List<WordsObject>();
        /// <summary>
        /// Search items scored after the screen items; must be set before a run because its Count
        /// is read unconditionally.
        /// </summary>
        private List<WordsObject> compareList;
        /// <summary>
        /// Report text accumulated in memory and cleared at the start of each run. The count header
        /// always goes here, even when result rows go to a file.
        /// </summary>
        private StringBuilder gBuffer = new StringBuilder();
        /// <summary>
        /// worker and dwEventArgs must both be set before a run: cancellation is polled on worker
        /// and recorded in dwEventArgs.Cancel, and progress is reported through worker.
        /// </summary>
        private BackgroundWorker worker;
        private DoWorkEventArgs dwEventArgs;
        /// <summary>
        /// When true, result and statistics rows go to stWriter instead of gBuffer; if stWriter is
        /// null, those rows are dropped.
        /// </summary>
        private bool toFileFlag = false;
        private StreamWriter stWriter;
        //結果を番号で出力する
        private bool resultNoFlag = false;
        /// <summary>
        /// When true, two rows follow each result row: kanji:concept,part-of-speech labels and
        /// their counts in matching columns.
        /// </summary>
        private bool statisticsFlag = false;
        //個々の出力文字数
        private int charNumLimits = 0;
        //TF・IDFにする
        private bool tf_idfFlag = false;
        //漢字100%一致を除外する
        private bool sameKanjiFlag = false;

        public WordCategorizer()
        { 
        }

        public void setSameKanjiFlag(bool b){
            sameKanjiFlag = b;
        }
        public void setTF_IDFflag(bool b)
        {
            tf_idfFlag = b;
        }

        public void setStatisticsFlag(bool b)
        {
            statisticsFlag = b;
        }
        public void setResultNoFlag(bool b)
        {
            resultNoFlag = b;
        }

        //単語制限文字数
        public void setCharNumLimits(int v)
        {
            // Zero means no truncation; otherwise each word is cut to this many characters, e.g. 3
            // turns 東京都庁 into 東京都.
            charNumLimits = v;
        }

        public void setStreamWriter(StreamWriter sw)
        {
            this.stWriter = sw;
        }

        public void setToFileFlag(bool b)
        {
            this.toFileFlag = b;
        }

        /// <summary>
        /// Returns the live builder, so the Clear at the start of the next run also empties what
        /// the caller holds.
        /// </summary>
        public StringBuilder getSearchResult()
        {
            return gBuffer;
        }

        public void setTextOpe(TextOpe tp)
        {
            this.tope = tp;
        }

        /**
         * コサイン類似度比較結果のGBufferの追加
         */ 
        private void addToGBuffer(WordsObject wobj,string poStr)
        {
            // Writes one row: an optional id, the left word, the right word, then poStr, which
            // carries its own line break (the score, or 類似値 for a header row). A null left word
            // drops that column.
            string wL = wobj.wordsL;
            string wR = wobj.wordsR;

            int cl = this.charNumLimits;
            //文字制限数はゼロでない時だけ文字サイズを調整する
            if (cl != 0)
            {
                // Truncation works on local copies, so the object's words stay full length for the
                // statistics rows.
                if (wL != null){
                    if(wL.Length > cl){
                        wL = wL.Substring(0, cl);
                    }
                }
                if (wR != null){
                    if(wR.Length > cl){
                        wR = wR.Substring(0, cl);
                    }
                }
            }

            //toFileFlagがfalseの場合は、GBufferに書き込む
            if (this.toFileFlag == false)
            {
                if(resultNoFlag == true)gBuffer.Append(wobj.id + "\t");
                if (wL == null)
                {
                    gBuffer.Append(wR + "\t" + poStr);
                }
                else
                {
                    gBuffer.Append(wL +"\t"+ wR + "\t" + poStr);
                }
            }
            //true の場合、ファイルに書き込む
            else
            {
                if (this.stWriter != null)
                {
                    if(resultNoFlag == true)stWriter.Write(wobj.id + "\t");
                    if (wL == null)
                    {
                        stWriter.Write(wR + "\t" + poStr);
                    }
                    else
                    {
                        stWriter.Write(wL + "\t" + wR + "\t" + poStr);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the distinct kanji of str in the U+4E00 to U+9FBB range that also occur in kcsv.
        /// For example, str 漢字漢 with a kcsv containing only 漢 gives 漢. The output order follows the
        /// HashSet's enumeration.
        /// </summary>
        private string getSearchedKanjies(string kcsv,string str)
        {
            StringBuilder sb = new StringBuilder();
            HashSet<string> hset = new HashSet<string>();
            char[] arys = str.ToCharArray();
            
            for (int i = 0; i < arys.Length; i++)
            {
                char c = arys[i];
                //漢字の範囲に含まれるとき、追加する
                if (c >= 0x4e00 && c <= 0x9fbb)
                {
                    if (kcsv.IndexOf(""+c) != -1)
                    {
                        hset.Add("" + c);
                    }
                }
            }
            foreach (string s in hset)
            {
                sb.Append(s);
            }
            return sb.ToString();
        }

        //gBufferに統計情報(漢字の概念・品詞と度数)を書き込む
        private void addStatisticsInfo(WordsObject wobj)
        {
            // gaiAry is indexed like kanGrpList, so a nonzero count at i names group i. The kanji
            // listed for it are those of the compared word (wordsR when checkSide is 0, otherwise
            // wordsL) that belong to that group.
            int[] gaiAry = wobj.gaiAry;
            StringBuilder sb = new StringBuilder();
            StringBuilder hb = new StringBuilder();
            if (resultNoFlag == true)
            {
                sb.Append(wobj.id + "\t");
                hb.Append(wobj.id + "\t");
            }
            string gS = "";
            string hS = "";
            for (int i = 0; i < gaiAry.Length; i++)
            {
                int degree = gaiAry[i];
                //概念度数検出
                if (degree != 0)
                {
                    KanjiGroup kg = this.kanGrpList[i];
                    if (wobj.checkSide == 0)gS = wobj.wordsR;
                    else gS = wobj.wordsL;
                    String gchar = getSearchedKanjies(kg.kanjicsv,gS);
                    sb.Append(gchar + ":" + this.gaiList[kg.gainenNum] + "," + this.hinList[kg.hinshiNum]);
                    // hb receives the count at the same tab position as its label in sb, so the
                    // two output rows line up column by column.
                    hb.Append(degree);
                    sb.Append("\t");
                    hb.Append("\t");
                }
            }
            gS = "";
            // Removes the final character, the trailing tab. With resultNoFlag and no nonzero
            // counts, that character is the tab after the id; with neither, both rows come out
            // empty.
            if (sb.Length > 0)
            {
                gS = sb.ToString().Substring(0, (sb.Length - 1));
                hS = hb.ToString().Substring(0, (hb.Length - 1));
            }

            if (toFileFlag == false)
            {
                gBuffer.Append(gS + "\r\n");
                gBuffer.Append(hS + "\r\n");
            }
            else
            {
                if (this.stWriter != null)
                {
                    stWriter.Write(gS + "\r\n");
                    stWriter.Write(hS + "\r\n");
                }
            }

        }

        /// <summary>
        /// Cancellation is checked here and again for each dictionary entry in
        /// searchWordsByCosSimilarity, after which no further item is searched. It sets
        /// dwEventArgs.Cancel so the worker ends as cancelled, not completed.
        /// </summary>
        public void setWordsObjectFromTextBox(string tstr,int cside,double minv,double maxv)
        {
            //キャンセルが押されたとき
            if (worker.CancellationPending)
            {
                dwEventArgs.Cancel = true;
                return;
            }

            // These are cleared only after the cancel check, so a run cancelled before it starts
            // leaves the previous results in place.
            this.woList.Clear();
            this.gBuffer.Clear();

            // Null or empty text skips parsing, which leaves woList empty so that only the search
            // items are scored.
            if (tstr != null && (!tstr.Equals("")))
            {
                this.makeWObjListFromText(tstr,cside);
            }

            //プログレスバーを準備する
            int wordsCount = 0;

            // Screen items get their counts here only in concept mode; dictionary and search items
            // are used as supplied.
            if (this.woList.Count != 0 && tf_idfFlag == false)
            {
                this.tope.setGainenHindoToArray(woList);
            }

            gBuffer.Append("画面項目: " + woList.Count + "\r\n");
            gBuffer.Append("検索項目: " + this.compareList.Count + "\r\n");
            gBuffer.Append("辞書項目: " + this.wordsList.Count + "\r\n");
            if(tf_idfFlag == true)gBuffer.Append("TF_IDF cos類似度\r\n");
            else gBuffer.Append("cos類似度\r\n");
            gBuffer.Append("\r\n");
            //一時登録されたWordsObjectについて検索しその結果をGBufferにsetする
            foreach (WordsObject b in woList)
            {
                searchWordsByCosSimilarity(b,minv,maxv,0);
                // searchWordsByCosSimilarity sets Cancel when it sees a pending cancel; returning
                // here stops both loops.
                if (dwEventArgs.Cancel) return;
                // Progress is computed before the counter is incremented, so 4 items report 0, 25,
                // 50 and 75. The counter restarts for the search items, so the bar runs twice.
                int percent = (int)(((float)wordsCount / (float)woList.Count) * 100.0f);
                worker.ReportProgress(percent);
                wordsCount++;
            }

            wordsCount = 0;
            foreach (WordsObject b in compareList)
            {
                searchWordsByCosSimilarity(b,minv,maxv,1);
                if (dwEventArgs.Cancel) return;
                int percent = (int)(((float)wordsCount / (float)compareList.Count) * 100.0f);
                worker.ReportProgress(percent);
                wordsCount++;
            }
            // In TF-IDF mode the screen items get no counts computed above, so this note is
            // appended to the report.
            if (woList.Count != 0 && tf_idfFlag == true)
            {
                gBuffer.Append("TF_IDFは画面からは比較できません。" + "\r\n");
            }

        }

        private void searchWordsByCosSimilarity(WordsObject cobj,double minv,double maxv,int type)
        {

            //検索結果用ヘッダーを出力する。
            addToGBuffer(cobj,"類似値\r\n");
            // The queried item's own row uses 類似値 in the score column, and its statistics follow
            // it directly.
            if(statisticsFlag == true)addStatisticsInfo(cobj);
            //比較する語句の漢字を取得する
            string wordones = "";
            // checkSide 0 takes the kanji from wordsR and 1 from wordsL; any other value leaves
            // the string empty.
            if (cobj.checkSide == 0) wordones = cobj.wordsR;
            else if (cobj.checkSide == 1) wordones = cobj.wordsL;
            char[] showkanjis = tope.collectKanjis(wordones);
            foreach (WordsObject b in wordsList)
            {
                if (worker.CancellationPending)
                {
                   dwEventArgs.Cancel = true;
                   return;
                }

                double cosv = 0;
                // TF-IDF mode compares the tfIDFs weights; otherwise it compares the integer
                // concept counts in gaiAry.
                if (tf_idfFlag == true) {
                    cosv = calcCosSimilarity(cobj.tfIDFs, b.tfIDFs);
                }
                else {
                    cosv = calcCosSimilarity(cobj.gaiAry, b.gaiAry);
                }
                // The score and bounds are compared as float, so tiny double rounding near a bound
                // is absorbed: 1.0000000000000002 becomes 1.0f and passes a maximum of 1.0. A NaN
                // score fails both comparisons and is never listed.
                float cosf = (float)cosv;
                if (cosf >= (float)minv && cosf <= (float)maxv)
                {
                    //sameKanjiFlagがtrueの時、同一漢字100%一致を回避する
                    if(sameKanjiFlag == true){
                        // With sameKanjiFlag set, an entry is skipped as soon as it shares at
                        // least one kanji with the query.
                        if (checkSameKanji(showkanjis, b))continue;
                    }
                    // Three decimals are shown, e.g. 0.86602 prints as 0.866; the range test above
                    // used the float value.
                    string ss = string.Format("{0:0.000}", cosv);
                    addToGBuffer(b, ss+"\r\n");
                    if (statisticsFlag == true) addStatisticsInfo(b);
                }
            }
        }

        /// <summary>
        /// Returns true at the first character common to compcs and the entry's kanji (wordsR for
        /// checkSide 0, wordsL for 1). The check costs the product of the two lengths.
        /// </summary>
        private bool checkSameKanji(char[] compcs,WordsObject wobj)
        {
            string wordones = "";
            if (wobj.checkSide == 0) wordones = wobj.wordsR;
            else if (wobj.checkSide == 1) wordones = wobj.wordsL;
            char[] wchars = tope.collectKanjis(wordones);

            for (int i = 0; i < compcs.Length; i++)
            {
                char c = compcs[i];
                for (int j = 0; j < wchars.Length; j++)
                {
                    if (c == wchars[j])
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Computes the dot product divided by the product of both norms: a=[1,0,1] and b=[1,1,0]
        /// give 1/(√2·√2)=0.5. An all-zero vector makes this 0/0, which is NaN. The two loops take
        /// their lengths from different arrays, so both arrays must be the same length.
        /// </summary>
        private double calcCosSimilarity(double[] aary,double[] bary)
        {
            double abnum = 0;
            for (int i = 0; i < bary.Length; i++)
            {
                double av = aary[i];
                double bv = bary[i];
                abnum += av * bv;
            }

            double aSum = 0;
            double bSum = 0;
            for (int i = 0; i < aary.Length; i++)
            {
                double av = aary[i];
                double bv = bary[i];
                aSum += av * av;
                bSum += bv * bv;
            }

            return (abnum / (Math.Sqrt(aSum) * Math.Sqrt(bSum)));
        }

        /// <summary>
        /// Same formula for the integer counts; each value is widened to double before multiplying,
        /// so large counts do not overflow int.
        /// </summary>
        private double calcCosSimilarity(int[] aary,int[] bary){
            double abnum = 0;
            for (int i = 0; i < bary.Length; i++) { 
                double av = aary[i];
                double bv = bary[i];
                abnum += av * bv;
            }

            double aSum = 0;
            double bSum = 0;
            for (int i = 0; i < aary.Length; i++) {
                double av = aary[i];
                double bv = bary[i];
                aSum += av * av;
                bSum += bv * bv;
            }    
            
            return (abnum / (Math.Sqrt(aSum) * Math.Sqrt(bSum)));
        }

        private void makeWObjListFromText(string tstr,int cside)
        {
            // Splitting on both \r and \n with empty entries removed treats \r\n as a single break
            // and drops blank lines. Ids therefore count only non-empty lines, starting at 1.
            string[] outS = tstr.Split(new char[] {'\r','\n'} ,StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < outS.Length; i++)
            {
                string st = outS[i];
                // Empty fields are removed, so a\t\tb yields two fields, not three, before
                // mform.setWordsSide sees them.
                string[] wstr = st.Split(new char[]{'\t'},StringSplitOptions.RemoveEmptyEntries);
                WordsObject wordObj = new WordsObject();
                wordObj.id = (i + 1);
                mform.setCheckSide(wordObj, cside);

                mform.setWordsSide(wordObj, wstr);
               
                // The sizes must match the dictionary vectors for calcCosSimilarity, and gaiAry's
                // length must equal kanGrpList.Count for addStatisticsInfo's lookup; the new
                // arrays start as zeros.
                wordObj.setHinshiArray(this.hinList.Count);
                wordObj.setGainenArray(this.kanGrpList.Count);
                wordObj.setTF_IDFArray(mform.getKanjiGroupList().Count);
                this.woList.Add(wordObj);
            }
        }

        public void setBackgroundWorker(BackgroundWorker bkw)
        {
            this.worker = bkw;
        }

        public void setDoWorkEventArgs(DoWorkEventArgs args)
        {
            this.dwEventArgs = args;
        }

        /// <summary>
        /// These setters keep the caller's list objects, so changes the caller makes later show up
        /// in the next run.
        /// </summary>
        public void setCompareList(List<WordsObject> list)
        {
            this.compareList = list;
        }

        public void setWordsList(List<WordsObject> list)
        {
            this.wordsList = list;
        }

        public void setKanjiGroupList(List<KanjiGroup> list)
        {
            this.kanGrpList = list;
        }

        public void setHinshiList(List<string> list)
        {
            this.hinList = list;
        }

        public void setGainenList(List<string> list)
        {
            this.gaiList = list; 
        }

    }
}
