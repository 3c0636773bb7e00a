namespace com.zalrenex {
    /// <summary>
    /// A value together with the text shown for it.
    /// </summary>
    public interface ITranslatedValue<T> {
        T Value { get; set; }
        string Translation { get; set; }
    }
}
