/*
 * Borderless form that hosts a SetupWizard control, sizes itself to that control, and forwards
 * StartWizard and the F1 key to it.
 */
using System.ComponentModel;
using System.Drawing;

namespace Modulus.InjectorSetup
{
    public class SetupWizardFrm : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components = null;
        private SetupWizard setupWizard;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // SetupWizardFrm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(638, 455);
            this.ControlBox = false;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "SetupWizardFrm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "SetupWizardFrm";
            this.ResumeLayout(false);
        }

        public SetupWizardFrm()
        {
            InitializeComponent();
            // The wizard is created after InitializeComponent so its size can set ClientSize,
            // overriding the designer's 638 by 455.
            setupWizard = new SetupWizard(this);
            Controls.Add(setupWizard);
            ClientSize = setupWizard.Size;
            // KeyPreview lets the form see F1 before any focused child control does.
            KeyPreview = true;
            this.KeyDown += new System.Windows.Forms.KeyEventHandler ( SetupWizardFrm_KeyDown );
        }

        public void StartWizard()
        {
            setupWizard.StartWizard();
        }

        private void SetupWizardFrm_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == System.Windows.Forms.Keys.F1)
            {
                // Marked handled so the key goes no further; the help handler is called with a
                // null sender and null args.
                e.Handled = true;
                setupWizard.cmdHelp_Action(null, null);
            }
        }
    }
}
