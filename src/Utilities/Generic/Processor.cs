namespace Lorsalia.Utilities.Generic
{
    [CppJsonQt]
    public struct Processor
    {
        public string Name { get; set; }
        public string Architecture { get; set; }
        /// <summary>
        /// Clock speed in MHz.
        /// </summary>
        public uint Speed { get; set; }
    }
}
