/*
 * Supplies a translator for command execution information that keeps the base translator's
 * behaviour unchanged.
 */
namespace Salary.DataAccess {
	/// <summary>
	/// 这个类是为CommandExecuteInformation所作的
	/// </summary>
	public class CommandExeInformationTranslator:Salary.Common.ExecuteInfo.ExecuteInfoTranslator {
		public CommandExeInformationTranslator(System.Xml.XmlElement xml):base(xml) {
		}
	}	
}
