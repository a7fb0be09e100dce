/*
 * Contract for a component: untyped input, output and config, plus Run.
 */
using System.ComponentModel;

namespace ElviTor.Component.IComponents;

public interface IBaseComponent
{
    object inputDatas { get; set; }
    object outputDatas { get; set; }
    object componentConfig { get; set; }
    void Run();
}
