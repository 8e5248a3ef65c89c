/*
 * Drives the real main window through xUnit: each test copies the classified kanji XML and the
 * settings file into a fresh temporary folder, makes it the current directory and starts a
 * TestForm whose dialogs are answered by a delegate instead of shown. Work is started with
 * PerformClick and pumped with wait until the BackgroundWorker finishes, and then tbox12, the tree
 * and the helper lists are checked. The current directory is process-wide and the settings file
 * carries state from one form to the next, so parallel test runs are turned off.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KanjiConceptorC.Tests {
	//ダイアログを開かず、テストの答えをダイアログに書いてOKとする
	class TestForm : MainForm {
		/// <summary>
		/// Each test sets this before a click that opens a dialog; the dialog gets whatever the
		/// delegate writes.
		/// </summary>
		public Action<CommonDialog> answer;
		protected override bool showDialog(CommonDialog dlg) {
			answer( dlg );
			// Always OK, so only the accepting path of each dialog is exercised.
			return true;
		}
	}

	//各テストは分類漢字XMLと設定ファイルを写した作業フォルダで窓を起動する
	public class MainFormTests : IDisposable {
		/// <summary>
		/// xUnit creates one instance per test, so every test gets its own folder, and Dispose
		/// restores this directory.
		/// </summary>
		private string oldDir = Environment.CurrentDirectory;
		private string dir = Path.Combine( Path.GetTempPath(), Path.GetRandomFileName() );

		public MainFormTests() {
			string bin = AppDomain.CurrentDomain.BaseDirectory;
			Directory.CreateDirectory( dir );
			// Copied from the build output so a test can overwrite its own XML or settings without
			// affecting the others.
			File.Copy( Path.Combine( bin, "ClassifiedKanji.xml" ), Path.Combine( dir, "ClassifiedKanji.xml" ) );
			File.Copy( Path.Combine( bin, "PropetyListFile.txt" ), Path.Combine( dir, "PropetyListFile.txt" ) );
			Environment.CurrentDirectory = dir;
		}

		public void Dispose() {
			Environment.CurrentDirectory = oldDir;
			Directory.Delete( dir, true );
		}

		private static TestForm start() {
			// With this context, BackgroundWorker posts ProgressChanged and RunWorkerCompleted
			// back to this thread, where wait's DoEvents runs them.
			SynchronizationContext.SetSynchronizationContext( new WindowsFormsSynchronizationContext() );
			TestForm f = new TestForm();
			f.Show();
			return f;
		}

		private static void wait(MainForm f) {
			while (f.bkWorker.IsBusy) {
				Application.DoEvents();
				Thread.Sleep( 5 );
			}
			// IsBusy drops before the posted completion handler runs, so one more pump delivers
			// it.
			Application.DoEvents();
		}

		private static string lastLine(MainForm f) {
			string[] lines = f.tbox12.Lines;
			// Second from last because tprintln ends every line with CRLF, which leaves an empty
			// final element.
			return lines[ lines.Length - 2 ];
		}

		//辞書はShift_JISの一列、検索ファイルはUTF-8の二列 (右列を比べる)
		private TestForm readLists() {
			string dict = Path.Combine( dir, "dict.txt" );
			string comp = Path.Combine( dir, "comp.txt" );
			// The blank line is not counted, so three dictionary entries remain.
			File.WriteAllText( dict, "山川\r\n\r\n日月\r\n食事\r\n", Encoding.GetEncoding( "Shift_JIS" ) );
			// LF-only lines with tab-separated columns; the right column is compared by default.
			File.WriteAllText( comp, "やま\t山林\nひ\t火\n", Encoding.UTF8 );
			TestForm f = start();
			// Index 1 is Shift_JIS in the combo box's item order.
			f.comboBoxEncode.SelectedIndex = 1;
			f.answer = dlg => ((FileDialog)dlg).FileName = dict;
			f.dictMenuItem.PerformClick();
			wait( f );
			// The second load re-reads the dictionary with its stored Shift_JIS, so its count
			// stays 3.
			f.comboBoxEncode.SelectedIndex = 0;
			f.answer = dlg => ((FileDialog)dlg).FileName = comp;
			f.compMenuItem.PerformClick();
			wait( f );
			Assert.Equal( "辞書項目: 3\r\n検索項目: 2\r\n", f.tbox12.Text );
			return f;
		}

		private static void search(TestForm f, string words) {
			f.tbox.Text = words;
			f.searchButton.PerformClick();
			wait( f );
		}

		[Fact]
		public void StartLoadsTreeAndLists() {
			TestForm f = start();
			TreeNode root = f.treeView1.Nodes[ 0 ];
			Assert.Equal( "kanji", root.Text );
			Assert.Equal( 3, root.Nodes.Count );
			Assert.Equal( "g:温度", root.Nodes[ 2 ].Nodes[ 2 ].Text );
			Assert.Equal( "k:暑,寒,温,冷,熱,火", root.Nodes[ 2 ].Nodes[ 2 ].Nodes[ 0 ].Text );
			Assert.Equal( new string[] { "名詞", "動詞", "形容詞" }, f.getHinshiList() );
			Assert.Equal( 10, f.xope.getGainenList().Count );
			// Index 4 is the fifth group in file order; hinshiNum 1 is 動詞 in the list checked
			// above.
			KanjiGroup kg = f.getKanjiGroupList()[ 4 ];
			Assert.Equal( "行,来,走,歩,帰,出,入,足", kg.kanjicsv );
			Assert.Equal( 1, kg.hinshiNum );
			Assert.Equal( "移動", f.xope.getGainenList()[ kg.gainenNum ] );
			f.Close();
			//属性の付いたルートも読む
			File.WriteAllText( "ClassifiedKanji.xml", "<kanji ver=\"1\"><h name=\"名詞\"><g name=\"自然\"><k>山,川</k></g></h></kanji>" );
			TestForm g = start();
			Assert.Equal( "k:山,川", g.treeView1.Nodes[ 0 ].Nodes[ 0 ].Nodes[ 0 ].Nodes[ 0 ].Text );
			g.Close();
		}

		[Fact]
		public void SettingFontAndColoursComeBackAfterRestart() {
			TestForm f = start();
			f.checkBoxTfIdf.Checked = true;
			f.radioCompL.Checked = true;
			f.comboBoxEncode.SelectedIndex = 2;
			f.textBoxMin.Text = "0.25";
			f.answer = dlg => ((FontDialog)dlg).Font = new Font( "IPAGothic", 14F, FontStyle.Bold );
			f.fontMenuItem.PerformClick();
			f.answer = dlg => ((ColorDialog)dlg).Color = Color.FromArgb( 10, 20, 30 );
			f.backColorMenuItem.PerformClick();
			f.answer = dlg => ((ColorDialog)dlg).Color = Color.FromArgb( 200, 210, 220 );
			f.foreColorMenuItem.PerformClick();
			// Closing raises FormClosing, which writes the settings file the next start reads
			// back.
			f.Close();

			TestForm g = start();
			Assert.True( g.checkBoxTfIdf.Checked );
			Assert.False( g.checkBoxSameKanji.Checked );
			Assert.True( g.radioCompL.Checked );
			Assert.False( g.radioCompR.Checked );
			Assert.Equal( 2, g.comboBoxEncode.SelectedIndex );
			Assert.Equal( "0.25", g.textBoxMin.Text );
			Assert.Equal( "IPAGothic", g.tbox.Font.Name );
			// The tree gets the same font as the word box.
			Assert.Equal( 14F, g.treeView1.Font.Size );
			Assert.Equal( FontStyle.Bold, g.tbox.Font.Style );
			Assert.Equal( Color.FromArgb( 10, 20, 30 ).ToArgb(), g.tbox12.BackColor.ToArgb() );
			Assert.Equal( Color.FromArgb( 10, 20, 30 ).ToArgb(), g.treeView1.BackColor.ToArgb() );
			Assert.Equal( Color.FromArgb( 200, 210, 220 ).ToArgb(), g.tbox.ForeColor.ToArgb() );
			Assert.Equal( Color.FromArgb( 200, 210, 220 ).ToArgb(), g.treeView1.ForeColor.ToArgb() );
			g.Close();
		}

		[Fact]
		public void KanjiGroupBeforeAnyHTagIsReportedOnTheWindow() {
			// A k element before any h element has no part of speech; the window reports it and
			// keeps no group at all, not even the later valid one.
			File.WriteAllText( "ClassifiedKanji.xml", "<kanji><k>山,川</k><h name=\"名詞\"><g name=\"自然\"><k>木</k></g></h></kanji>" );
			TestForm f = start();
			Assert.Equal( "山,川: hタグ読込エラー!", lastLine( f ) );
			Assert.Empty( f.getKanjiGroupList() );
			f.Close();
		}

		[Fact]
		public void KanjiSearchWalksEveryHitAndWraps() {
			TestForm f = start();
			// 山 is in one group and 火 in two, giving 3 hits; 事 adds none.
			f.kanjiBox.Text = "山火事";
			f.kanjiSearchButton.PerformClick();
			Assert.Equal( "山 1/3", lastLine( f ) );
			Assert.Equal( "k:山,川,海,森,林,木,水,火,土,石", f.treeView1.SelectedNode.Text );
			f.nextButton.PerformClick();
			Assert.Equal( "火 2/3", lastLine( f ) );
			Assert.Equal( "k:山,川,海,森,林,木,水,火,土,石", f.treeView1.SelectedNode.Text );
			f.nextButton.PerformClick();
			Assert.Equal( "火 3/3", lastLine( f ) );
			Assert.Equal( "k:暑,寒,温,冷,熱,火", f.treeView1.SelectedNode.Text );
			// The selected hit is also painted blue.
			Assert.Equal( Color.Blue, f.treeView1.SelectedNode.BackColor );
			// After the last hit, next wraps back to the first.
			f.nextButton.PerformClick();
			Assert.Equal( "山 1/3", lastLine( f ) );
			Assert.Equal( "k:山,川,海,森,林,木,水,火,土,石", f.treeView1.SelectedNode.Text );
			f.Close();
		}

		[Fact]
		public void RepeatedKanjiIsSearchedOnceAndNoKanjiIsNotFound() {
			TestForm f = start();
			// The repeated 火 is searched once, giving 2 hits, not 4; の adds none.
			f.kanjiBox.Text = "火の火";
			f.kanjiSearchButton.PerformClick();
			Assert.Equal( "火 1/2", lastLine( f ) );
			Assert.Equal( 2, f.xope.getTreeNodeList().Count );
			f.nextButton.PerformClick();
			f.nextButton.PerformClick();
			Assert.Equal( "火 1/2", lastLine( f ) );
			f.kanjiBox.Text = "ひらがな";
			f.kanjiSearchButton.PerformClick();
			Assert.Equal( "ひらがな: 漢字が見つかりません。", lastLine( f ) );
			f.Close();
		}

		[Fact]
		public void CountSearchComparesScreenWordsAndComparisonEntries() {
			TestForm f = readLists();
			// 海 and 山川 share only 自然, so cos is 1.000. 火 has 自然 and 温度, and 山川 has 自然 twice, so
			// cos = 2/(√2·2) ≈ 0.707. 日月 and 食事 fall below the 0.5 minimum.
			search( f, "海\r\n" );
			Assert.Equal( "画面項目: 1\r\n検索項目: 2\r\n辞書項目: 3\r\ncos類似度\r\n\r\n"
				+ "海\t類似値\r\n山川\t1.000\r\n"
				+ "やま\t山林\t類似値\r\n山川\t1.000\r\n"
				+ "ひ\t火\t類似値\r\n山川\t0.707\r\n", f.tbox12.Text );
			f.Close();
		}

		[Fact]
		public void FlagsAndLimitChangeTheResult() {
			TestForm f = readLists();
			f.checkBoxResultNo.Checked = true;
			f.checkBoxStatistics.Checked = true;
			f.checkBoxSameKanji.Checked = true;
			// A limit of 1 cuts compared words to one character: やま shows as や and 山林 as 山.
			f.textBoxCharLimit.Text = "1";
			// With the screen left column chosen, the line 川\t火 is compared through 川, as the
			// 川:自然,名詞 statistics line shows.
			f.radioScreenL.Checked = true;
			search( f, "川\t火\r\n" );
			Assert.Equal( "画面項目: 1\r\n検索項目: 2\r\n辞書項目: 3\r\ncos類似度\r\n\r\n"
				+ "1\t川\t火\t類似値\r\n1\t川:自然,名詞\r\n1\t1\r\n"
				+ "1\tや\t山\t類似値\r\n1\t山林:自然,名詞\r\n1\t2\r\n"
				+ "2\tひ\t火\t類似値\r\n2\t火:自然,名詞\t火:温度,形容詞\r\n2\t1\t1\r\n"
				+ "1\t山\t0.707\r\n1\t山川:自然,名詞\r\n1\t2\r\n", f.tbox12.Text );
			f.Close();
		}

		[Fact]
		public void TfIdfSearchWeighsComparisonEntries() {
			TestForm f = readLists();
			f.checkBoxTfIdf.Checked = true;
			// Lowered so the 0.303 TF-IDF score passes.
			f.textBoxMin.Text = "0.3";
			search( f, "海" );
			// Screen words can't be compared by TF-IDF, so 海 gets only its header and a message,
			// while the comparison entries are still scored.
			Assert.Equal( "画面項目: 1\r\n検索項目: 2\r\n辞書項目: 3\r\nTF_IDF cos類似度\r\n\r\n"
				+ "海\t類似値\r\n"
				+ "やま\t山林\t類似値\r\n山川\t1.000\r\n"
				+ "ひ\t火\t類似値\r\n山川\t0.303\r\n"
				+ "TF_IDFは画面からは比較できません。\r\n", f.tbox12.Text );
			//左列の「やま」には漢字が無く、重みは全て0のまま
			f.radioCompL.Checked = true;
			f.compMenuItem.PerformClick();
			wait( f );
			// Ten weights, one per concept in the gainen list.
			Assert.Equal( new double[ 10 ], f.tope.getCompareList()[ 0 ].tfIDFs );
			f.Close();
		}

		[Fact]
		public void ResultsGoToTheChosenFileInTheChosenEncoding() {
			TestForm f = readLists();
			string outPath = Path.Combine( dir, "out.txt" );
			f.checkBoxToFile.Checked = true;
			// Index 2 is EUC-JP, used for the result file.
			f.comboBoxEncode.SelectedIndex = 2;
			f.answer = dlg => ((FileDialog)dlg).FileName = outPath;
			search( f, "海" );
			Assert.Equal( "海\t類似値\r\n山川\t1.000\r\n"
				+ "やま\t山林\t類似値\r\n山川\t1.000\r\n"
				+ "ひ\t火\t類似値\r\n山川\t0.707\r\n", File.ReadAllText( outPath, Encoding.GetEncoding( "EUC-JP" ) ) );
			// No result line reaches the box when results go to the file.
			Assert.DoesNotContain( "類似値", f.tbox12.Text );
			f.Close();
		}

		[Fact]
		public void SaveWritesTheResultBoxInTheChosenEncoding() {
			TestForm f = start();
			string outPath = Path.Combine( dir, "saved.txt" );
			f.tbox12.Text = "山川\t1.000\r\n";
			f.comboBoxEncode.SelectedIndex = 1;
			f.answer = dlg => ((FileDialog)dlg).FileName = outPath;
			// Saving uses no worker, so the file can be read right after the click.
			f.saveMenuItem.PerformClick();
			Assert.Equal( "山川\t1.000\r\n", File.ReadAllText( outPath, Encoding.GetEncoding( "Shift_JIS" ) ) );
			f.Close();
		}

		[Fact]
		public void CancelStopsALongRead() {
			string dict = Path.Combine( dir, "long.txt" );
			StringBuilder sb = new StringBuilder();
			// Large enough that the read is still running when cancel is clicked.
			for (int i=0; i<20000; i++) sb.Append( "山川日月\r\n" );
			File.WriteAllText( dict, sb.ToString() );
			TestForm f = start();
			f.answer = dlg => ((FileDialog)dlg).FileName = dict;
			f.dictMenuItem.PerformClick();
			f.cancelButton.PerformClick();
			wait( f );
			Assert.Equal( "キャンセルしました。", lastLine( f ) );
			// The read stopped before reaching every line.
			Assert.True( f.tope.getWordsList().Count < 20000 );
			f.Close();
		}
	}
}
