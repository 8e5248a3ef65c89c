/*
 * Saves and restores UI settings in a tab-separated text file under a relative path.
 * savePropertyInfo writes one "name<TAB>value" line for each radio button, check box, text box and
 * combo box on a tab page, including radio buttons inside group boxes, and then Font, BColor and
 * FColor lines taken from one text box. readPropertyInfo reads the file back. Lines with four or
 * more fields go to the font and colour handler, and shorter lines go to a matcher that finds a
 * control by name. Controls are recognised by their exact runtime type name, so a subclass of any
 * of these controls is neither saved nor restored.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.Drawing;

namespace KanjiConceptorC {
	public class PropertyOpe : MFormInf {
		private MainForm mform = null;
		/// <summary>
		/// Relative path, so the file is resolved against the process's current working directory.
		/// </summary>
		private static string propPath = "PropetyListFile.txt";

		public PropertyOpe(){ }

		public void readPropertyInfo(TabPage tbpg, TextBox tbox, TextBox tbox12, TreeView tview){
			String[] strLines;
			if(!File.Exists(propPath)){
				MessageBox.Show("初期値設定ファイルが在りません。","読込エラー");
				return;
			}
			strLines = getLines( propPath );
			for (int i=0; i<strLines.Length; i++) {
				// RemoveEmptyEntries drops empty fields, so a text box saved with empty text comes
				// back as a single field.
				string[] words = strLines[i].Split( new Char[] {'\t'},StringSplitOptions.RemoveEmptyEntries );
				// Control lines carry at most two fields, and the Font, BColor and FColor lines
				// carry exactly four, which is what separates the two kinds of line.
				if (words.Length >= 4) {
					setColorFontToBoxAndTree( words, tbox, tbox12, tview );
					continue;
				}
				setValuesToComponents( words, tbpg );
			}
		}

		private void setColorFontToBoxAndTree(string[] words, TextBox tbox, TextBox tbox12, TreeView tview){
			// The font goes to tbox and tview only, while the colours also go to tbox12.
			if (words[0].Equals("Font")){
				FontStyle fstyle = FontStyle.Regular;
				// Only the exact text "Italic" or "Bold" is recognised. Any other style text,
				// including a combined one, gives Regular.
				if (words[3].Equals("Italic")) fstyle = FontStyle.Italic;
				else if (words[3].Equals("Bold")) fstyle = FontStyle.Bold;
				Font fnt = new Font( words[1], (float)Convert.ToDouble( words[2] ), fstyle);
				tbox.Font = fnt;
				tview.Font = fnt;
			} else if(words[0].Equals("BColor")){
				// Example: the line "BColor<TAB>255<TAB>255<TAB>255" gives opaque white. Each
				// value must be 0 to 255 for Color.FromArgb to accept it.
				int[] rgbV = getRGBIntValue( words[1], words[2], words[3] );
				Color clr = Color.FromArgb( 255, rgbV[0], rgbV[1], rgbV[2] );
				tbox.BackColor = clr;
				tbox12.BackColor = clr;
				tview.BackColor = clr;
			} else if(words[0].Equals("FColor")){
				int[] rgbV = getRGBIntValue( words[1], words[2], words[3] );
				Color clr = Color.FromArgb( 255, rgbV[0], rgbV[1], rgbV[2] );
				tbox.ForeColor = clr;
				tbox12.ForeColor = clr;
				tview.ForeColor = clr;
			}
		}

		private int[] getRGBIntValue(string r, string g, string b){
			return new int[] {Convert.ToInt32(r),Convert.ToInt32(g),Convert.ToInt32(b)};
		}

		private void setValuesToComponents(string[] words, TabPage tbpg){
			for (int i=0; i<tbpg.Controls.Count; i++) {
				Control c1 = tbpg.Controls[ i ];
				// Every child of a group box is cast to RadioButton, so a group box on this page
				// must hold only radio buttons.
				if (c1.GetType().ToString().Equals( "System.Windows.Forms.GroupBox" )){
					GroupBox grbox = (GroupBox)c1;
					Control.ControlCollection cc = grbox.Controls;
					for (int j=0; j<cc.Count; j++) {
						RadioButton rbtn= (RadioButton)cc[ j ];
						if (words[0].Equals( rbtn.Name )) {
							if (words[1].Equals( "True" )){
								rbtn.Checked = true;
								// Select also gives focus to the restored radio button.
								rbtn.Select(); }
							else rbtn.Checked = false;
						}
					}
				}
				if (c1.GetType().ToString().Equals( "System.Windows.Forms.RadioButton" )) {
					if (words[0].Equals( c1.Name )) {
						if (words[1].Equals( "True" )) ((RadioButton)c1).Checked = true;
						else ((RadioButton)c1).Checked = false;
						// The first matching radio button or check box ends the scan. Text boxes
						// and combo boxes do not return, so every control keeps being checked.
						return;
					}
				}
				if (c1.GetType().ToString().Equals( "System.Windows.Forms.CheckBox" )){
					if (words[0].Equals( c1.Name )) {
						if (words[1].Equals( "True" )) ((CheckBox)c1).Checked = true;
						else ((CheckBox)c1).Checked = false;
						return;
					}
				}
				if (c1.GetType().ToString().Equals( "System.Windows.Forms.TextBox" )){
					// The length check covers the single-field line left when a text box was saved
					// empty, and that box is left unchanged.
					if (words[0].Equals( c1.Name ) && words.Length > 1) {
						((TextBox)c1).Text = words[1];
						((TextBox)c1).Select( ((TextBox)c1).Text.Length, 0 );
					}
				}
				if (c1.GetType().ToString().Equals( "System.Windows.Forms.ComboBox" )){
					// The saved SelectedIndex is restored as it is, so a saved -1 clears the
					// selection.
					if (words[0].Equals( c1.Name )) {
						((ComboBox)c1).SelectedIndex = Convert.ToInt32(words[1]);
					}
				}
			}
		}

		private String[] getLines(String fname){
			return File.ReadAllLines( fname );
		}

		public void savePropertyInfo(TabPage tbpg, TextBox tbox) {
			// FileMode.Create truncates any existing file, so each save replaces the whole
			// settings file.
			FileStream fs = new FileStream(propPath, FileMode.Create, FileAccess.Write);
			StreamWriter sw= new StreamWriter(fs,System.Text.Encoding.UTF8);
			string cmr = "\r\n";
			for (int i=0; i<tbpg.Controls.Count; i++) {
				Control c1 =  tbpg.Controls[ i ];
				// The same type-name tests as in setValuesToComponents, so whatever is written
				// here can be matched again on reading.
				if (c1.GetType().ToString().Equals( "System.Windows.Forms.GroupBox" )){
					GroupBox grbox = (GroupBox)c1;
					Control.ControlCollection cc = grbox.Controls;
					for (int j=0; j<cc.Count; j++) {
						RadioButton rbtn= (RadioButton)cc[ j ];
						string st2 = rbtn.Name +"\t"+ rbtn.Checked;
						sw.Write( st2 + cmr );
					}
				}
				if (c1.GetType().ToString().Equals( "System.Windows.Forms.RadioButton" )) {
					string st2 = c1.Name + "\t" + ((RadioButton)c1).Checked;
					sw.Write( st2 + cmr );
				}
				if (c1.GetType().ToString().Equals( "System.Windows.Forms.CheckBox" )){
					string st2 = c1.Name + "\t" + ((CheckBox)c1).Checked;
					sw.Write( st2 + cmr );
				}
				if (c1.GetType().ToString().Equals( "System.Windows.Forms.TextBox" )){
					string st2 = c1.Name + "\t" + ((TextBox)c1).Text;
					sw.Write( st2 + cmr );
				}
				if (c1.GetType().ToString().Equals( "System.Windows.Forms.ComboBox" )){
					string st2 = c1.Name + "\t" + ((ComboBox)c1).SelectedIndex;
					sw.Write( st2 + cmr );
				}
			}
			Font fnt = tbox.Font;
			// The style is written as text, which setColorFontToBoxAndTree compares against
			// "Italic" and "Bold".
			string st3 = "Font\t" + fnt.Name +"\t"+ fnt.Size +"\t"+ fnt.Style;
			sw.Write( st3 + cmr );
			string st4 = "BColor\t" + tbox.BackColor.R +"\t"+ tbox.BackColor.G +"\t"+ tbox.BackColor.B;
			sw.Write( st4 + cmr );
			string st5 = "FColor\t" + tbox.ForeColor.R +"\t"+ tbox.ForeColor.G +"\t"+ tbox.ForeColor.B;
			sw.Write( st5 + cmr );
			// Closing the writer flushes buffered text before the stream is closed.
			sw.Close();
			fs.Close();
		}
	}
}
