/*
 * Holds the link text and the action, controller and view names for one link.
 */
using System;
using System.Web;
using System.Web.Mvc;
using BTermServices.Models;

namespace BTermServices.Views
{
    public class Action
    {
        public string linkText;
        public string actionName;
        public string controllerName;
        public string viewName;
    }
}
