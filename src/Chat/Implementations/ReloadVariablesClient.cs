/*
 * Chat command that reloads the client's variables when a line starts with
 * "/reloadvariablesclient".
 */
using Welremex;
namespace Chat.Implementations
{
	internal class ReloadVariablesClient : ChatCommand
	{
		public override string Header
		{
			get
			{
				return "/reloadvariablesclient";
			}
		}

		public override void ProcessCommand(string chatItem)
		{
			General.Settings.VariablesHelper.ReloadVariables();
		}
	}
}
