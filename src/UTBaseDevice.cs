using System;
using System.Xml;
using System.Xml.Linq;

namespace DRAVALIN.Device
{
    public abstract class UTBaseDevice : IDisposable
    {
        /// <summary>
        /// The device's configuration element, an XmlElement or an XElement.
        /// </summary>
        protected object m_Element;

        /// <summary>
        /// The host hands the configuration element in here, then calls LoadSetting.
        /// </summary>
        public object Element
        {
            set { m_Element = value; }
        }

        /// <summary>
        /// The base holds nothing to release. The finalizer of a derived class calls Dispose, so
        /// it is not run again once Dispose has been called.
        /// </summary>
        public virtual void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        public virtual bool Initiate()
        {
            return true;
        }

        public virtual bool GetParameter(string aParameter, ref object aValue)
        {
            return false;
        }

        public virtual bool SetParameter(string aParameter, object aValue)
        {
            return false;
        }

        protected abstract bool LoadSpecificAttribute(XmlElement pXmlElement);

        protected abstract bool LoadSpecificAttribute(XElement pXElement);

        protected abstract bool UpdateSpecificAttribute(XmlElement pXmlElement);

        protected abstract bool UpdateSpecificAttribute(XElement pXElement);

        public abstract iSetupForm GetSetupForm();
    }
}
