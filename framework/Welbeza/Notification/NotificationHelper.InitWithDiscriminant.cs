namespace Welbeza
{
    public partial class NotificationHelper
    {
        private string m_Discriminant;

        /// <summary>
        /// Init with a discriminant (the process definition ID) that picks the variant of the template.
        /// </summary>
        public string Init(string TemplateID, string SenderID, string Discriminant)
        {
            m_Discriminant = Discriminant;
            return Init(TemplateID, SenderID);
        }
    }
}
