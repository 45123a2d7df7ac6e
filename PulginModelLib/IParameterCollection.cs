/*
 * Stores Parameter objects by name; CheckParameter is write-only and PatternCount is read-only.
 */
namespace PulginModelLib
{
    public interface IParameterCollection
    {
        void Add(string name, Parameter param);

        Parameter GetValue(string key);

        CheckParameterDelegate CheckParameter { set; }

        int PatternCount { get; }
    }
}
