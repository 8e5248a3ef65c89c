/*
 * Base for the helper classes: it holds the main form set through setMainForm and forwards the
 * static print calls to the main form's output methods.
 */
namespace KanjiConceptorC {
	public class MFormInf {
		public MainForm mform = null;
		public MFormInf(){	}

		public void setMainForm( MainForm mf ){
			mform = mf;
		}

		public static void println(string str){
			MainForm.println( str );
		}
		public static void print(string str){
			MainForm.print( str );
		}
		public static void tprintln(string str){
			MainForm.tprintln( str );
		}
		public static void tprint(string str){
			MainForm.tprint( str );
		}
	}
}
