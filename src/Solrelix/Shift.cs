/*
 * Work shifts, where ANY is its own value and not a combination of DAY and NIGHT.
 */
namespace Solrelix {
    public enum Shift {
        DAY, NIGHT, ANY
    }
}
