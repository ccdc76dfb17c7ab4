namespace Welbeza
{
    public partial class EmailChannel
    {
        /// <summary>A channel of normal priority that asks for no acknowledgement.</summary>
        public EmailChannel()
            : this(PriorityType.Normal, false)
        {
        }
    }
}
