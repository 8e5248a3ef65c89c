/*
 * Entry point: sets the visual-style and text-rendering defaults, then runs MainForm's message
 * loop.
 */
using System;
using System.Windows.Forms;

namespace KanjiConceptorC {
	internal sealed class Program {
		[STAThread]
		private static void Main(string[] args) {
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new MainForm());
		}
	}
}
