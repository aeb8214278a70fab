// Stand-in for the platform's Kingdee.BOS.DataEntity.KDH5Card.H5LayOutChangEnity: a layout change of the mobile console.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.DataEntity.KDH5Card
{
    public class H5LayOutChangEnity
    {
        public string Key { get; set; }
    }
}
