using Solrelix;

/// <summary>
/// Encapsulates a message for sending between components using Component.Receive(...).
/// </summary>
public struct Message
{
	/// <summary>
	/// Receivers look messages up by this string, so the text must match the constants in Messages
	/// exactly.
	/// </summary>
	public readonly string m_messageID;
	/// <summary>
	/// Defaults to 0 when the single-argument constructor is used.
	/// </summary>
	public readonly float m_mainParameter;

	/// <summary>
	/// Initializes a new instance of the <see cref="Message"/> struct.
	/// </summary>
	/// <param name="messageID">Message ID (looked up using hashing).</param>
	public Message(string messageID)
	{
		m_messageID = messageID;
		m_mainParameter = 0.0f;
	} // constructor

	/// <summary>
	/// Initializes a new instance of the <see cref="Message"/> struct.
	/// </summary>
	/// <param name="messageID">Message ID (looked up using hashing).</param>
	/// <param name="mainParameter">Main parameter.</param>
	public Message(string messageID, float mainParameter)
	{
		m_messageID = messageID;
		m_mainParameter = mainParameter;
	} // constructor
} // struct Message

/// <summary>
/// Contains all the component messages used in the game.
/// </summary>
public class Messages
{
	/*********
	 *
	 * Needs
	 *
	 ********/
	public static readonly string HUNGER_REDUCED = "HUNGER_REDUCED";
	public static readonly string BOREDOM_REDUCED = "BOREDOM_REDUCED";
	public static readonly string BLADDER_REDUCED = "BLADDER_REDUCED";
	public static readonly string REST_REDUCED = "REST_REDUCED";

	/************
	 * 
	 * Symptoms
	 * 
	 ************/
	public static readonly string UNCOVER_SYMPTOMS = "UNCOVER_SYMPTOMS";

	/********
	 * 
	 * Stretchers
	 * 
	 *******/
	public static readonly string OVERRIDE_BY_PROCEDURE_SCRIPT = "OVERRIDE_BY_PROCEDURE_SCRIPT";
	/// <summary>
	/// Cancelling a procedure-script override has its own message; the script override and its
	/// cancel must be sent as a pair.
	/// </summary>
	public static readonly string CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT = "CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT";
	public static readonly string OVERRIDE_BY_GOING_TO_STRETCHER = "OVERRIDE_BY_GOING_TO_STRETCHER";
	public static readonly string OVERRIDE_BY_MOVING_STRETCHER = "OVERRIDE_BY_MOVING_STRETCHER";
	/// <summary>
	/// The value differs from the field name and says pushing, so receivers have to compare against
	/// this constant and not the name text.
	/// </summary>
	public static readonly string CANCEL_OVERRIDE_BY_MOVING_STRETCHER = "CANCEL_OVERRIDE_BY_PUSHING_STRETCHER";

	/*********
	 * 
	 *  Patient
	 * 
	 * ********/
	public static readonly string PATIENT_RELEASED = "PATIENT_RELEASED";

	/**********
	 * 
	 *  Staffs
	 * 
	 * ********/
	public static readonly string TECHNOLOGIST_FINISHED_PROCEDURE = "TECHNOLOGIST_FINISHED_PROCEDURE";
	public static readonly string DOCTOR_FINISHED_PROCEDURE = "DOCTOR_FINISHED_PROCEDURE";
	public static readonly string NURSE_FINISHED_PROCEDURE = "NURSE_FINISHED_PROCEDURE";
	public static readonly string NURSE_FINISHED_PROCEDURE_WAIT_WITH_PATIENT = "NURSE_FINISHED_PROCEDURE_WAIT_WITH_PATIENT";

	/*************
	 * 
	 * Stretcher
	 * 
	 ************/
	public static readonly string STRETCHER_MOVE_TO_STRETCHER = "STRETCHER_MOVE_TO_STRETCHER";
	public static readonly string STRETCHER_MOVE_TO_BED = "STRETCHER_MOVE_TO_BED";

} // class Messages
