namespace vsoftware_comman_api
{
    // One row of the import log: a folder, how many messages it holds and how many are saved.
    public class savingLogProgress
    {
        public string mailbox_name { get; set; }
        public string folder_path { get; set; }
        public int loaded_message_count { get; set; }
        /// <summary>
        /// Can end below loaded_message_count, as the import tests expect.
        /// </summary>
        public int saved_message_count { get; set; }
    }
}
