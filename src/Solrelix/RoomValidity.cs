/*
 * Room validity values are powers of two, so several problems can combine in one value.
 */
namespace Solrelix {
	[System.Flags]
	public enum RoomValidity {
		OK = 1,
		MISSING_EQUIPMENT = 2,
		MISSING_STAFF = 4,
		INACCESSIBLE = 8,
		DEPARTMENT_CLOSED = 16,
		INACCESSIBLE_PATIENTS = 32,
		OUTDOORS = 64,
		SEGMENT = 128,
		DEPARTMENT_NOT_ASSIGNED = 256,
		UNINSTALLED_OBJECTS = 512,
		MISSING_DLC = 1024
	}
}
