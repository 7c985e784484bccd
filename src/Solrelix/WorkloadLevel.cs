/*
 * Workload levels in rising order, from NONE as zero to CRITICAL as four.
 */
namespace Solrelix {
	public enum WorkloadLevel {
		NONE, LOW, MEDIUM, HIGH, CRITICAL
	}
}
