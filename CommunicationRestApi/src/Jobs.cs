/*
 * Declares an IJobs implementation whose body adds no members.
 */
using CommonData.Data;

namespace CommunicationRestApi;

public class Jobs : IJobs
{

}
