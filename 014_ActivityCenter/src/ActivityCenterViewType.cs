/*
 * The two view modes that ActivityCenterController switches the model between.
 */
namespace ActivityCenter
{
    public enum ActivityCenterViewType
    {
        StudentView,
        TeacherView,
    }
}
