/*
 * Says whether an alarm fires on a monitor view's state or a resource's state.
 */
namespace Gallerel.Model.Config;

public enum AlarmTriggerTypes
{
    MonitorViewState, ResourceState
}
