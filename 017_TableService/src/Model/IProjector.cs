namespace Table_Service.Model
{
    /// <summary>
    /// A projector the table can switch; ProjectorFactory picks the Casio or the Cosmo one.
    /// </summary>
    public interface IProjector
    {
        void TurnOnProjector();
        void TurnOffProjector();
        bool IsProjecting();
    }
}
