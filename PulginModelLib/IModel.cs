/*
 * Named plugin model; only Initialize receives the IHost, and the other calls take no arguments.
 */
namespace PulginModelLib
{
    public interface IModel
    {
        string Name { get; }

        void Initialize(IHost host);

        void StartTest();

        void EndTest();

        void Update();
    }
}
