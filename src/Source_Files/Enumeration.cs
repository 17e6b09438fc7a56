namespace MelsaNix.Source_Files
{
    /// <summary>
    /// Choices that clients send as numbers.
    /// </summary>
    public class Enumeration
    {
        public class CommonEnum
        {
            /// <summary>
            /// The boot change a client selects ("selectedinstence").
            /// </summary>
            public enum SetBootConfig
            {
                CurrentBoot,
                ProvisionBootmenu,
                Onetimeboot,
                NextbootDefault,
            }
        }
    }
}
