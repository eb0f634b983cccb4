/*
 * Enum with two storage roots, Persist and Stream.
 */
namespace pure.utils.fileTools {
    public enum StoragePath {
        Persist,
        Stream
    }
}
