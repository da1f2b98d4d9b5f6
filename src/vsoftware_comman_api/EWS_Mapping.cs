/*
 * A dialog that picks the target mailbox for one source file. The caller sets CurrentPSTFile,
 * MailBoxList and OutlookMappingText before showing it; MailBoxList must not be null when the form
 * loads. After the dialog closes, the caller reads changeAction and, when it is true, reads
 * OutlookMappingText.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace vsoftware_comman_api
{
    // Chooses the mailbox that one source file goes to.
    public partial class EWS_Mapping : Form
    {
        public EWS_Mapping()
        {
            InitializeComponent();
        }

        public string CurrentPSTFile { get; set; }
        public string OutlookMappingText { get; set; }
        public List<String> MailBoxList { get; set; }
        public ExchangeService exservices { get; set; }
        public bool changeAction { get; set; }

        private void EWS_Mapping_Load(object sender, EventArgs e)
        {
            labelFile.Text = CurrentPSTFile;
            comboBoxMailbox.Items.AddRange(MailBoxList.ToArray());
            // If OutlookMappingText is null or not in the list, the combo box is left with no
            // selection.
            comboBoxMailbox.SelectedItem = OutlookMappingText;
        }

        private void buttonOk_Click(object sender, EventArgs e)
        {
            // With nothing selected, OK closes the dialog without touching changeAction, so
            // changeAction keeps whatever value it had before.
            if (comboBoxMailbox.SelectedItem != null)
            {
                OutlookMappingText = comboBoxMailbox.SelectedItem.ToString();
                changeAction = true;
            }
            this.Close();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            changeAction = false;
            this.Close();
        }
    }
}
