/*
 * Builds the main window, joins four helper objects to each other and to one BackgroundWorker,
 * then loads the classified kanji XML and the saved settings. The two file menus register files
 * and re-read both word lists, and the search button copies the settings tab into WordCategorizer;
 * both hand the slow work to the worker, and DoWork chooses its branch by whether an argument was
 * passed. Progress and completion come back through the worker's events, where the completion
 * handler closes any result file and writes the outcome into tbox12. Static tprint and tprintln
 * let other classes write to that box through the one stored form instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace KanjiConceptorC {
	/// <summary>
	/// The main window: the kanji tree, the word box, the result and message box and the settings
	/// tab. It creates XmlOpe, TextOpe, WordCategorizer and PropertyOpe and joins them.
	/// </summary>
	public class MainForm : Form {
		//分類漢字XMLは設定ファイルと同じく作業フォルダから読む
		private static string xmlPath = "ClassifiedKanji.xml";
		//setCheckSideの種類: 0 辞書ファイル, 1 検索ファイル, 2 画面の単語
		private const int screenType = 2;
		/// <summary>
		/// Overwritten by every constructor, so the static print methods write to the most recently
		/// created form.
		/// </summary>
		private static MainForm mainForm = null;

		internal XmlOpe xope = new XmlOpe();
		internal TextOpe tope = new TextOpe();
		internal WordCategorizer wcat = new WordCategorizer();
		internal PropertyOpe pope = new PropertyOpe();
		/// <summary>
		/// Shared by file reading and searching; both entry points return early while IsBusy, so
		/// only one job runs at a time.
		/// </summary>
		internal BackgroundWorker bkWorker = new BackgroundWorker();
		/// <summary>
		/// This class never adds to it; showSelection reads it by the selected index.
		/// </summary>
		private List<string> oneKanjiList = new List<string>();
		/// <summary>
		/// Each entry is {path, encoding name}. Both lists are re-read on every load, so choosing
		/// new comparison files still reloads the dictionary with its stored encoding.
		/// </summary>
		private List<string[]> dictPaths = new List<string[]>();
		private List<string[]> compPaths = new List<string[]>();
		/// <summary>
		/// Non-null only between the start of a file-output search and the completion handler,
		/// which closes and clears it.
		/// </summary>
		private StreamWriter resultWriter = null;
		/// <summary>
		/// Parsed on the UI thread before the worker starts, so DoWork reads these fields and not
		/// the text boxes.
		/// </summary>
		private double minValue;
		private double maxValue;

		internal TreeView treeView1;
		internal TextBox tbox;
		internal TextBox tbox12;
		internal TextBox kanjiBox;
		internal Button kanjiSearchButton, nextButton, searchButton, cancelButton;
		internal ProgressBar progressBar1;
		internal TabControl tabControl1;
		internal TabPage tabPageWords, tabPageSettings;
		internal ComboBox comboBoxEncode;
		internal RadioButton radioDictR, radioDictL, radioCompR, radioCompL, radioScreenR, radioScreenL;
		internal TextBox textBoxMin, textBoxMax, textBoxCharLimit;
		internal CheckBox checkBoxResultNo, checkBoxStatistics, checkBoxTfIdf, checkBoxSameKanji, checkBoxToFile;
		internal ToolStripMenuItem dictMenuItem, compMenuItem, saveMenuItem, fontMenuItem, backColorMenuItem, foreColorMenuItem;
		private MenuStrip menuStrip1;
		private OpenFileDialog openFileDialog1 = new OpenFileDialog();
		private SaveFileDialog saveFileDialog1 = new SaveFileDialog();
		private FontDialog fontDialog1 = new FontDialog();
		private ColorDialog colorDialog1 = new ColorDialog();

		public MainForm() {
			// Created before anything else and closed only after the XML and settings are read, so
			// it stays up for the whole startup.
			OpeningDialog odlg = new OpeningDialog();
			// Stored first so static tprintln works, but tprint also needs tbox12, which exists
			// only once InitializeComponent has run.
			mainForm = this;
			InitializeComponent();

			xope.setMainForm( this );
			tope.setMainForm( this );
			wcat.setMainForm( this );
			pope.setMainForm( this );
			bkWorker.WorkerReportsProgress = true;
			bkWorker.WorkerSupportsCancellation = true;
			bkWorker.DoWork += new DoWorkEventHandler( bkWorker_DoWork );
			bkWorker.ProgressChanged += new ProgressChangedEventHandler( bkWorker_ProgressChanged );
			bkWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler( bkWorker_RunWorkerCompleted );

			xope.setTreeView( treeView1 );
			tope.setBackgroundWorker( bkWorker );
			tope.setKanjiGroupList( xope.getKanjiGroupList() );
			wcat.setTextOpe( tope );
			wcat.setBackgroundWorker( bkWorker );
			wcat.setKanjiGroupList( xope.getKanjiGroupList() );
			wcat.setHinshiList( xope.getHinshiList() );
			wcat.setGainenList( xope.getGainenList() );
			wcat.setWordsList( tope.getWordsList() );
			wcat.setCompareList( tope.getCompareList() );

			xope.readClassifiedKanjiXml( xmlPath );
			// Restores the settings tab, the word box and the font and colours written by
			// savePropertyInfo when the form closed.
			pope.readPropertyInfo( tabPageSettings, tbox, tbox12, treeView1 );
			odlg.Close();
		}

		private void InitializeComponent() {
			this.SuspendLayout();
			this.Font = new System.Drawing.Font("MS UI Gothic", 9F);
			this.ClientSize = new System.Drawing.Size(900, 620);
			this.Name = "MainForm";
			this.Text = "漢字概念分類";
			this.FormClosing += new FormClosingEventHandler( MainForm_FormClosing );

			// menuStrip1
			this.dictMenuItem = new ToolStripMenuItem("辞書ファイル読込...", null, new EventHandler( dictMenuItem_Click ));
			this.compMenuItem = new ToolStripMenuItem("検索ファイル読込...", null, new EventHandler( compMenuItem_Click ));
			this.saveMenuItem = new ToolStripMenuItem("結果保存...", null, new EventHandler( saveMenuItem_Click ));
			this.fontMenuItem = new ToolStripMenuItem("フォント...", null, new EventHandler( fontMenuItem_Click ));
			this.backColorMenuItem = new ToolStripMenuItem("背景色...", null, new EventHandler( backColorMenuItem_Click ));
			this.foreColorMenuItem = new ToolStripMenuItem("文字色...", null, new EventHandler( foreColorMenuItem_Click ));
			ToolStripMenuItem fileMenu = new ToolStripMenuItem("ファイル(&F)");
			fileMenu.DropDownItems.AddRange(new ToolStripItem[] { dictMenuItem, compMenuItem, saveMenuItem });
			ToolStripMenuItem viewMenu = new ToolStripMenuItem("表示(&V)");
			viewMenu.DropDownItems.AddRange(new ToolStripItem[] { fontMenuItem, backColorMenuItem, foreColorMenuItem });
			this.menuStrip1 = new MenuStrip();
			this.menuStrip1.Items.AddRange(new ToolStripItem[] { fileMenu, viewMenu });

			// treeView1
			this.treeView1 = place(new TreeView(), "treeView1", "", 8, 32, 260, 580);
			this.treeView1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
			this.treeView1.HideSelection = false;

			// 漢字検索
			Label kanjiLabel = place(new Label(), "kanjiLabel", "漢字検索", 280, 36, 64, 20);
			this.kanjiBox = place(new TextBox(), "kanjiBox", "", 348, 32, 200, 24);
			this.kanjiSearchButton = place(new Button(), "kanjiSearchButton", "検索", 556, 31, 78, 26);
			this.kanjiSearchButton.Click += new EventHandler( kanjiSearchButton_Click );
			this.nextButton = place(new Button(), "nextButton", "次へ", 640, 31, 78, 26);
			this.nextButton.Click += new EventHandler( nextButton_Click );

			// tabPageWords
			this.tbox = place(new TextBox(), "tbox", "", 6, 6, 592, 200);
			this.tbox.Multiline = true;
			this.tbox.AcceptsTab = true;
			this.tbox.ScrollBars = ScrollBars.Both;
			this.tbox.WordWrap = false;
			this.tbox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.searchButton = place(new Button(), "searchButton", "類似検索", 6, 212, 78, 26);
			this.searchButton.Click += new EventHandler( searchButton_Click );
			this.cancelButton = place(new Button(), "cancelButton", "キャンセル", 90, 212, 78, 26);
			this.cancelButton.Click += new EventHandler( cancelButton_Click );
			this.progressBar1 = place(new ProgressBar(), "progressBar1", "", 176, 214, 422, 22);
			this.progressBar1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.tbox12 = place(new TextBox(), "tbox12", "", 6, 244, 592, 264);
			this.tbox12.Multiline = true;
			this.tbox12.ScrollBars = ScrollBars.Both;
			this.tbox12.WordWrap = false;
			this.tbox12.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.tabPageWords = place(new TabPage(), "tabPageWords", "単語", 0, 0, 604, 516);
			this.tabPageWords.Controls.AddRange(new Control[] { tbox, searchButton, cancelButton, progressBar1, tbox12 });

			// tabPageSettings: PropertyOpeが名前で保存・復元する
			this.comboBoxEncode = place(new ComboBox(), "comboBoxEncode", "", 120, 12, 120, 24);
			this.comboBoxEncode.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboBoxEncode.Items.AddRange(new object[] { "UTF-8", "Shift_JIS", "EUC-JP" });
			this.comboBoxEncode.SelectedIndex = 0;
			this.radioDictR = place(new RadioButton(), "radioDictR", "右列", 10, 16, 64, 22);
			this.radioDictL = place(new RadioButton(), "radioDictL", "左列", 80, 16, 64, 22);
			this.radioCompR = place(new RadioButton(), "radioCompR", "右列", 10, 16, 64, 22);
			this.radioCompL = place(new RadioButton(), "radioCompL", "左列", 80, 16, 64, 22);
			this.radioScreenR = place(new RadioButton(), "radioScreenR", "右列", 10, 16, 64, 22);
			this.radioScreenL = place(new RadioButton(), "radioScreenL", "左列", 80, 16, 64, 22);
			this.radioDictR.Checked = this.radioCompR.Checked = this.radioScreenR.Checked = true;
			this.textBoxMin = place(new TextBox(), "textBoxMin", "0.5", 120, 190, 120, 24);
			this.textBoxMax = place(new TextBox(), "textBoxMax", "1.0", 120, 220, 120, 24);
			this.textBoxCharLimit = place(new TextBox(), "textBoxCharLimit", "0", 120, 250, 120, 24);
			this.checkBoxResultNo = place(new CheckBox(), "checkBoxResultNo", "結果番号を出力する", 12, 290, 300, 22);
			this.checkBoxStatistics = place(new CheckBox(), "checkBoxStatistics", "統計情報を出力する", 12, 316, 300, 22);
			this.checkBoxTfIdf = place(new CheckBox(), "checkBoxTfIdf", "TF・IDFで比較する", 12, 342, 300, 22);
			this.checkBoxSameKanji = place(new CheckBox(), "checkBoxSameKanji", "同じ漢字を含む語を除外する", 12, 368, 300, 22);
			this.checkBoxToFile = place(new CheckBox(), "checkBoxToFile", "結果をファイルに出力する", 12, 394, 300, 22);
			//PropertyOpeはGroupBoxの子を全てRadioButtonとして読むので、ラジオボタンだけを入れる
			GroupBox dictGroup = place(new GroupBox(), "dictGroup", "辞書ファイル", 12, 48, 228, 44);
			dictGroup.Controls.AddRange(new Control[] { radioDictR, radioDictL });
			GroupBox compGroup = place(new GroupBox(), "compGroup", "検索ファイル", 12, 96, 228, 44);
			compGroup.Controls.AddRange(new Control[] { radioCompR, radioCompL });
			GroupBox screenGroup = place(new GroupBox(), "screenGroup", "画面の単語", 12, 144, 228, 44);
			screenGroup.Controls.AddRange(new Control[] { radioScreenR, radioScreenL });
			this.tabPageSettings = place(new TabPage(), "tabPageSettings", "設定", 0, 0, 604, 516);
			this.tabPageSettings.Controls.AddRange(new Control[] {
				place(new Label(), "encodeLabel", "文字コード", 12, 16, 100, 20), comboBoxEncode,
				dictGroup, compGroup, screenGroup,
				place(new Label(), "minLabel", "類似値 最小", 12, 192, 100, 20), textBoxMin,
				place(new Label(), "maxLabel", "類似値 最大", 12, 222, 100, 20), textBoxMax,
				place(new Label(), "limitLabel", "文字数制限", 12, 252, 100, 20), textBoxCharLimit,
				checkBoxResultNo, checkBoxStatistics, checkBoxTfIdf, checkBoxSameKanji, checkBoxToFile });

			// tabControl1
			this.tabControl1 = place(new TabControl(), "tabControl1", "", 280, 64, 612, 548);
			this.tabControl1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.tabControl1.TabPages.AddRange(new TabPage[] { tabPageWords, tabPageSettings });

			this.Controls.AddRange(new Control[] { tabControl1, kanjiLabel, kanjiBox, kanjiSearchButton, nextButton, treeView1, menuStrip1 });
			this.MainMenuStrip = this.menuStrip1;
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		//部品に名前・文字・位置・大きさを付ける
		private static T place<T>(T c, string name, string text, int x, int y, int w, int h) where T : Control {
			// Returns the same control typed as T, so a caller can create, place and assign it in
			// one expression.
			c.Name = name;
			c.Text = text;
			c.Location = new System.Drawing.Point(x, y);
			c.Size = new System.Drawing.Size(w, h);
			return c;
		}

		public static void println(string str) {
			Console.WriteLine( str );
		}
		public static void print(string str) {
			Console.Write( str );
		}
		//結果・メッセージ欄に書き込む
		public static void tprintln(string str) {
			// CRLF is what a Windows TextBox needs for a line break; it also leaves an empty last
			// element in Lines.
			tprint( str + "\r\n" );
		}
		public static void tprint(string str) {
			mainForm.tbox12.AppendText( str );
		}

		public List<KanjiGroup> getKanjiGroupList() {
			return xope.getKanjiGroupList();
		}
		public List<string> getHinshiList() {
			return xope.getHinshiList();
		}
		public List<string> getOneKanjiList() {
			return oneKanjiList;
		}

		//一列の行は右列、二列以上の行は一列目を左列、二列目を右列にする
		public void setWordsSide(WordsObject wo, string[] words) {
			// "山川" sets only wordsR; "やま\t山林" sets wordsL to やま and wordsR to 山林; columns past the
			// second are ignored, and an empty array changes nothing.
			if (words.Length == 1) wo.wordsR = words[ 0 ];
			else if (words.Length >= 2) {
				wo.wordsL = words[ 0 ];
				wo.wordsR = words[ 1 ];
			}
		}

		//種類ごとに設定タブで選んだ列を設定する (0 右列, 1 左列)
		public void setCheckSide(WordsObject wo, int type) {
			// type indexes this array (0 dictionary, 1 comparison, 2 screen), so any other value
			// throws. Only the left button is tested; anything else gives 0.
			RadioButton[] lefts = new RadioButton[] { radioDictL, radioCompL, radioScreenL };
			wo.checkSide = lefts[ type ].Checked ? 1 : 0;
		}

		//ダイアログを開き、OKで閉じられたかを返す
		protected virtual bool showDialog(CommonDialog dlg) {
			// Virtual so a subclass can fill in the dialog and report OK without showing it.
			return dlg.ShowDialog() == DialogResult.OK;
		}

		private void kanjiSearchButton_Click(object sender, EventArgs e) {
			xope.selectTree( kanjiBox.Text, 0 );
			showSelection();
		}

		private void nextButton_Click(object sender, EventArgs e) {
			xope.nextSelection();
			showSelection();
		}

		//選択中の漢字と、検索結果の中での位置を表示する
		private void showSelection() {
			int cnt = xope.getTreeNodeList().Count;
			if (cnt <= 0) {
				tprintln( kanjiBox.Text + ": 漢字が見つかりません。" );
				return;
			}
			// The index is 1-based and shown as, for example, 山 1/3, hence idx - 1.
			int idx = xope.getSelectedTnIndex();
			tprintln( oneKanjiList[ idx - 1 ] + " " + idx + "/" + cnt );
		}

		private void dictMenuItem_Click(object sender, EventArgs e) {
			readWordsFiles( dictPaths );
		}

		private void compMenuItem_Click(object sender, EventArgs e) {
			readWordsFiles( compPaths );
		}

		//選んだファイルを文字コードと共に登録し、概念を二重に数えないよう両方のリストを読み直す
		private void readWordsFiles(List<string[]> paths) {
			// RunWorkerAsync throws while the worker is busy, so the click is ignored instead.
			if (bkWorker.IsBusy) return;
			openFileDialog1.Multiselect = true;
			if (!showDialog( openFileDialog1 )) return;
			// Cleared only after OK, so cancelling the dialog keeps the previous files.
			paths.Clear();
			foreach (string fname in openFileDialog1.FileNames) {
				// The encoding is captured at selection time, so the dictionary and comparison
				// files may use different ones.
				paths.Add( new string[] { fname, comboBoxEncode.Text } );
			}
			progressBar1.Value = 0;
			// A null argument makes DoWork read files instead of searching.
			bkWorker.RunWorkerAsync( null );
		}

		private void searchButton_Click(object sender, EventArgs e) {
			if (bkWorker.IsBusy) return;
			wcat.setToFileFlag( checkBoxToFile.Checked );
			wcat.setResultNoFlag( checkBoxResultNo.Checked );
			wcat.setStatisticsFlag( checkBoxStatistics.Checked );
			wcat.setTF_IDFflag( checkBoxTfIdf.Checked );
			wcat.setSameKanjiFlag( checkBoxSameKanji.Checked );
			// A non-numeric value throws here, on the UI thread, before any job starts.
			wcat.setCharNumLimits( Convert.ToInt32( textBoxCharLimit.Text ) );
			minValue = Convert.ToDouble( textBoxMin.Text );
			maxValue = Convert.ToDouble( textBoxMax.Text );
			if (checkBoxToFile.Checked) {
				if (!showDialog( saveFileDialog1 )) return;
				// false overwrites an existing file; the writer is closed in the completion
				// handler.
				resultWriter = new StreamWriter( saveFileDialog1.FileName, false, Encoding.GetEncoding( comboBoxEncode.Text ) );
				wcat.setStreamWriter( resultWriter );
			}
			progressBar1.Value = 0;
			// The screen text as a non-null argument selects the search branch in DoWork.
			bkWorker.RunWorkerAsync( tbox.Text );
		}

		private void cancelButton_Click(object sender, EventArgs e) {
			// Only flags the request; the job ends on its own and arrives at the completion
			// handler as Cancelled.
			bkWorker.CancelAsync();
		}

		//引数が無い時はファイルの読込、有る時は画面の単語の検索
		private void bkWorker_DoWork(object sender, DoWorkEventArgs e) {
			// Handed over first so the helpers set Cancel and Result on these same arguments.
			tope.setDoWorkEventArgs( e );
			wcat.setDoWorkEventArgs( e );
			if (e.Argument == null) {
				tope.makeWordsObjList( dictPaths, 0 );
				tope.makeWordsObjList( compPaths, 1 );
				// A cancelled read skips the frequency and TF-IDF steps and leaves Result unset.
				if (e.Cancel) return;
				tope.setGainenHindo();
				tope.setTF_IDFValue();
				// For example, a four-line dictionary file with one blank line gives 辞書項目: 3 in
				// the tests.
				e.Result = "辞書項目: " + tope.getWordsList().Count + "\r\n検索項目: " + tope.getCompareList().Count + "\r\n";
				return;
			}
			wcat.setWordsObjectFromTextBox( (string)e.Argument, screenType, minValue, maxValue );
			e.Result = wcat.getSearchResult().ToString();
		}

		private void bkWorker_ProgressChanged(object sender, ProgressChangedEventArgs e) {
			//行ごとに届くので、値が変わった時だけ描き直す
			if (progressBar1.Value != e.ProgressPercentage) progressBar1.Value = e.ProgressPercentage;
		}

		private void bkWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
			// Closed before the outcome is checked, so the file is released after an error or a
			// cancel too.
			if (resultWriter != null) {
				resultWriter.Close();
				resultWriter = null;
			}
			progressBar1.Value = 0;
			// Errors and cancels append a line, but success replaces the whole box with the
			// result.
			if (e.Error != null) tprintln( e.Error.Message );
			else if (e.Cancelled) tprintln( "キャンセルしました。" );
			else tbox12.Text = (string)e.Result;
		}

		private void saveMenuItem_Click(object sender, EventArgs e) {
			if (!showDialog( saveFileDialog1 )) return;
			tope.saveText( tbox12.Text, saveFileDialog1.FileName, comboBoxEncode.Text );
		}

		//readPropertyInfoと同じく、フォントは単語欄とツリーに、色は両方のテキストボックスとツリーに付ける
		private void fontMenuItem_Click(object sender, EventArgs e) {
			fontDialog1.Font = tbox.Font;
			if (!showDialog( fontDialog1 )) return;
			tbox.Font = fontDialog1.Font;
			treeView1.Font = fontDialog1.Font;
		}

		private void backColorMenuItem_Click(object sender, EventArgs e) {
			colorDialog1.Color = tbox.BackColor;
			if (!showDialog( colorDialog1 )) return;
			tbox.BackColor = tbox12.BackColor = treeView1.BackColor = colorDialog1.Color;
		}

		private void foreColorMenuItem_Click(object sender, EventArgs e) {
			colorDialog1.Color = tbox.ForeColor;
			if (!showDialog( colorDialog1 )) return;
			tbox.ForeColor = tbox12.ForeColor = treeView1.ForeColor = colorDialog1.Color;
		}

		private void MainForm_FormClosing(object sender, FormClosingEventArgs e) {
			// Saves the settings tab and word box for readPropertyInfo to restore at the next
			// start.
			pope.savePropertyInfo( tabPageSettings, tbox );
		}
	}
}
