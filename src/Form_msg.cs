/*
 * A small window whose one docked, centred label shows whatever text is assigned through msg.
 */
using System.Windows.Forms;

namespace SMTRecognition_WebCam {
    public partial class Form_msg : Form {
        public Form_msg() {
            InitializeComponent();
        }

        public string msg {
            get { return label1.Text; }
            set { label1.Text = value; }
        }
    }
}
