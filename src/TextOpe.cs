/*
 * Reads tab-separated word files into two lists of entries, a word list and a comparison list. For
 * each entry it counts how many kanji from its chosen side fall into each kanji group, then turns
 * those counts into TF-IDF weights computed over both lists together. It is meant to run inside a
 * BackgroundWorker: setBackgroundWorker, setDoWorkEventArgs, setKanjiGroupList and the inherited
 * setMainForm must be called first, because the reading and counting methods report progress
 * through the worker and the reading loop checks for cancellation. The required order is
 * makeWordsObjList for each list, then setGainenHindo, then setTF_IDFValue.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;

namespace KanjiConceptorC {
	public class TextOpe : MFormInf {
		private BackgroundWorker worker = null;
		private DoWorkEventArgs dwEventArgs = null;
		/// <summary>
		/// Each group supplies its kanji string plus the hinshiNum and id values used as indexes
		/// into an entry's count arrays.
		/// </summary>
		private List<KanjiGroup> kanGrpList = null;
		private List<WordsObject> wordsList = new List<WordsObject>();
		private List<WordsObject> compareList = new List<WordsObject>();

		public TextOpe(){	}

		public void setTF_IDFValue(){
			// Both lists are merged so that the IDF document count covers every entry. The weights
			// are written into each entry's own tfIDFs array.
			List<WordsObject> wo = new List<WordsObject>();
			foreach (WordsObject w1 in wordsList) wo.Add( w1 );
			foreach (WordsObject w1 in compareList) wo.Add( w1 );
			setTFValueToArray( wo );
			double[] df_idfs = calcIDF( wo );
			calcTF_IDF( wo, df_idfs );
		}

		public void calcTF_IDF(List<WordsObject> list, double[] idfs){
			for (int i=0; i<list.Count; i++) {
				WordsObject wo = list[ i ];
				for (int j=0; j<wo.tfIDFs.Length; j++){
					// idfs is sized by the kanji group count, the same size makeWordsObject gives
					// tfIDFs.
					wo.tfIDFs[ j ] *= idfs[ j ];
				}
			}
		}

		public double[] calcIDF(List<WordsObject> list){
			int[] df = new int[ mform.getKanjiGroupList().Count ];
			for (int i=0; i<list.Count; i++) {
				WordsObject wo = list[ i ];
				for (int j=0; j<wo.gaiAry.Length; j++) {
					// df[j] is the number of entries that contain at least one kanji of group j.
					if (wo.gaiAry[ j ] != 0) df[ j ] += 1;
				}
			}
			double[] idf = new double[ mform.getKanjiGroupList().Count ];
			for (int j=0; j<df.Length; j++) {
				double pp = df[ j ];
				if (pp != 0) {
					// Natural log of total entries over df. Example: 10 entries with group j in 2
					// of them gives ln(5) ≈ 1.609. Dividing by the double pp avoids integer
					// division.
					idf[ j ] = Math.Log( list.Count  / pp);
				} else idf[ j ] = pp;
			}
			return idf;
		}

		/// <summary>
		/// Term frequency is each group's count over the entry's total; an entry with no counted
		/// kanji keeps all zeros.
		/// </summary>
		public void setTFValueToArray(List<WordsObject> list){
			for (int i=0; i<list.Count; i++) {
				WordsObject wo = list[ i ];
				int sum = 0;
				for (int j=0; j<wo.gaiAry.Length; j++) {
					sum += wo.gaiAry[ j ];
				}
				if (sum == 0) continue;
				for (int j=0; j<wo.gaiAry.Length; j++) {
					// Example: counts {2,0,1,1} have a sum of 4, giving {0.5, 0, 0.25, 0.25}.
					wo.tfIDFs[ j ] = (double)wo.gaiAry[ j ] / sum;
				}
			}
		}

		public void setGainenHindo() {
			setGainenHindoToArray(wordsList);
			setGainenHindoToArray(compareList);
		}
		public void setGainenHindoToArray(List<WordsObject> list){
			int cnt = 0;
			foreach (WordsObject wobj in list) {
				string strs = "";
				// checkSide selects which text of the entry is counted: 0 reads wordsR, and
				// anything else reads wordsL.
				if (wobj.checkSide == 0) strs = wobj.wordsR;
				else strs = wobj.wordsL;
				char[] kChars = collectKanjis( strs );
				if (kChars != null) {
					setGainenVector( wobj, kChars );
				}
				// Progress is computed before cnt is incremented, so 4 entries report 0, 25, 50
				// and 75.
				int pro = (int)( (float)cnt/(float)(list.Count) * 100 );
				worker.ReportProgress( pro );
				cnt++;
			}
		}

		private void setGainenVector(WordsObject wobj, char[] kcs){
			// A kanji in several groups is counted once in each of them, and a repeated kanji in
			// the text is counted each time it appears.
			foreach (KanjiGroup kg in kanGrpList) {
				for (int i=0; i<kcs.Length; i++) {
					char kc = kcs[ i ];
					if (kg.kanjicsv.IndexOf( kc ) != -1) {
						wobj.hinAry[ kg.hinshiNum ]++;
						wobj.gaiAry[ kg.id ]++;
					}
				}
			}
		}

		public char[] collectKanjis(string str){
			if (str == null) return null;
			List<char> lst = new List<char>();
			char[] cary = str.ToCharArray();
			for (int i=0; i<cary.Length; i++) {
				char c1 = cary[ i ];
				// Keeps only characters in the CJK Unified Ideographs range. An empty array is
				// returned when none are found.
				if (c1 >= '\u4E00' && c1 <= '\u9FBB') {
					lst.Add( c1 );
				}
			}
			return lst.ToArray();
		}

		public void makeWordsObjList(List<string[]> pathList, int type) {
			// Only type 0 and type 1 are handled. Any other type clears and reads nothing.
			if (type == 0) wordsList.Clear();
			else if (type == 1) compareList.Clear();
			foreach (string[] paths in pathList) {
				if (type == 0) {
					readWordsFile(paths, wordsList, type);
				}else if (type == 1) {
					readWordsFile(paths, compareList, type);
				}
			}
		}

		private void readWordsFile(string[] strs, List<WordsObject> list, int type) {
			// Each path entry is a file name followed by the name of its encoding.
			string[] lines = getLines( strs[0], strs[1] );
			// The id counter restarts for each file, so ids are 1-based per file. Blank lines do
			// not use up an id.
			int cid = 0;
			for (int i=0; i<lines.Length; i++) {
				string oneL = lines[ i ];
				if (oneL.Length <= 0) continue;
				int pro = (int)( (float)i/(float)(lines.Length) * 100 );
				worker.ReportProgress( pro );
				if (worker.CancellationPending) {
					// The entries read so far stay in the list. Any remaining files in
					// makeWordsObjList also stop at their first non-blank line.
					dwEventArgs.Cancel = true;
					return;
				}
				makeWordsObject(oneL, list, cid++, type);
			}
		}

		private void makeWordsObject(string str, List<WordsObject> list, int id, int type) {
			string[] words = str.Split( new Char[] { '\t' } ,StringSplitOptions.RemoveEmptyEntries);
			WordsObject wo = new WordsObject();
			wo.id = id+1;
			mform.setCheckSide( wo, type );
			mform.setWordsSide( wo, words);
			wo.setHinshiArray( mform.getHinshiList().Count );
			wo.setGainenArray( mform.getKanjiGroupList().Count );
			wo.setTF_IDFArray( mform.getKanjiGroupList().Count );
			list.Add( wo );
		}

		public void saveText(string text, string fname, string encodStr) {
			FileStream fs = new FileStream(fname, FileMode.Create, FileAccess.Write);
			// The encoding is looked up by name. A null or empty text still leaves a newly
			// created, truncated file.
			StreamWriter sw= new StreamWriter(fs,System.Text.Encoding.GetEncoding(encodStr));
			if ( !( text == null || text.Length <= 0 )) {
				sw.Write( text );
			}
			sw.Close();
			fs.Close();
		}

		public String[] getLines(String fname, String encodStr){
			StreamReader sr = new StreamReader(fname, Encoding.GetEncoding( encodStr ));
			List<string> lst = new List<string>();
			while (sr.Peek() > -1) {
				lst.Add( sr.ReadLine() );
			}
			sr.Close();
			return lst.ToArray();
		}

		public void setBackgroundWorker(BackgroundWorker bkw){
			worker = bkw;
		}
		public void setDoWorkEventArgs(DoWorkEventArgs args) {
			dwEventArgs = args;
		}
		public void setKanjiGroupList(List<KanjiGroup> list) {
			kanGrpList = list;
		}

		public List<WordsObject> getWordsList() {
			return wordsList;
		}
		public List<WordsObject> getCompareList() {
			return compareList;
		}
	}
}
