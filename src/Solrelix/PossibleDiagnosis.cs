using GLib;

namespace Solrelix
{
	/// <summary>
	/// This class encapsulates a possible diagnosis and its probability.
	/// </summary>
	[System.Xml.Serialization.XmlRoot]
	public class PossibleDiagnosis
	{
		/// <summary>
		/// Points at the condition entry rather than copying it, so serialization stores the
		/// reference only.
		/// </summary>
		public GameDBPointer<GameDBMedicalCondition> m_diagnosis;
		public float m_probability;
		/// <summary>
		/// The constructor never sets this, so it stays zero until other code weights the
		/// probability.
		/// </summary>
		public float m_probabilityWeighted;

		/// <summary>
		/// Initializes a new instance of the <see cref="PossibleDiagnosis"/> class (for serialization only).
		/// </summary>
		public PossibleDiagnosis()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PossibleDiagnosis"/> class.
		/// </summary>
		/// <param name="diagnosis">Diagnosis.</param>
		/// <param name="probability">Probaility.</param>
		public PossibleDiagnosis(GameDBMedicalCondition diagnosis, float probability)
		{
			// The entry converts to a GameDBPointer here; a null entry gives a pointer with
			// nothing behind it.
			m_diagnosis = diagnosis;
			m_probability = probability;
		} // constructor
	} // class PossibleDiagnosis
} // namespace Solrelix
