/*
 * Abstract base whose subclasses supply loading, per-frame update, drawing and unloading.
 */
namespace XNBase.Base
{
    public abstract class XNGamestate
    {
        public abstract void Draw();

        public abstract void Update();

        public abstract void Load(string param);

        public abstract void Unload();
    }
}
