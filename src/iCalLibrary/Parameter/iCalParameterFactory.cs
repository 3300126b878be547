/*
 * Turns a parameter name into the matching iCalParameter subclass by comparing it with each
 * subclass's RepName in turn. Names it does not know fall back to a plain iCalParameter.
 */
namespace iCalLibrary.Parameter
{
	public class iCalParameterFactory
	{
		public iCalParameterFactory()
		{
		}

		/// <summary>
		/// Names compare exactly and case-sensitively with the lowercase RepName values. "partstat"
		/// gives iCalParticipationStatus, while "PARTSTAT", an unknown name or null gives the base
		/// class. The result has an empty Values list, and its Name is left empty.
		/// </summary>
		public iCalParameter Create(string paramName)
		{
			iCalParameter param = null;
			if (paramName == iCalAlternateTextRepresentation.RepName)
			{
				param = new iCalAlternateTextRepresentation();
			}
			else if (paramName == iCalCommonName.RepName)
			{
				param = new iCalCommonName();
			}
			else if (paramName == iCalCalendarUserType.RepName)
			{
				param = new iCalCalendarUserType();
			}
			else if (paramName == iCalDelegators.RepName)
			{
				param = new iCalDelegators();
			}
			else if (paramName == iCalDelegatees.RepName)
			{
				param = new iCalDelegatees();
			}
			else if (paramName == iCalDirectoryEntryReference.RepName)
			{
				param = new iCalDirectoryEntryReference();
			}
			else if (paramName == iCalInlineEncoding.RepName)
			{
				param = new iCalInlineEncoding();
			}
			else if (paramName == iCalFormatType.RepName)
			{
				param = new iCalFormatType();
			}
			else if (paramName == iCalFreeBusyTimeType.RepName)
			{
				param = new iCalFreeBusyTimeType();
			}
			else if (paramName == iCalLanguage.RepName)
			{
				param = new iCalLanguage();
			}
			else if (paramName == iCalGroupOrListMember.RepName)
			{
				param = new iCalGroupOrListMember();
			}
			else if (paramName == iCalParticipationStatus.RepName)
			{
				param = new iCalParticipationStatus();
			}
			else if (paramName == iCalRecurrenceIdentifierRange.RepName)
			{
				param = new iCalRecurrenceIdentifierRange();
			}
			else if (paramName == iCalAlarmTriggerRelationship.RepName)
			{
				param = new iCalAlarmTriggerRelationship();
			}
			else if (paramName == iCalRelationshipType.RepName)
			{
				param = new iCalRelationshipType();
			}
			else if (paramName == iCalParticipationRole.RepName)
			{
				param = new iCalParticipationRole();
			}
			else if (paramName == iCalRSVPExpectation.RepName)
			{
				param = new iCalRSVPExpectation();
			}
			else if (paramName == iCalSentBy.RepName)
			{
				param = new iCalSentBy();
			}
			else if (paramName == iCalTimeZoneIdentifierParameter.RepName)
			{
				param = new iCalTimeZoneIdentifierParameter();
			}
			else if (paramName == iCalValueDataType.RepName)
			{
				param = new iCalValueDataType();
			}
			else
			{
				param = new iCalParameter();
			}
			return param;
		}
	}
}
