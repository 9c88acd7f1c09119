/*
 * Hosts an ActiveX PDF viewer with a digital-signature add-in and limits its toolbar so that
 * documents can only be viewed and sealed. The constructor creates the controls, sets the
 * authorization values, fetches the add-in into m_Sig, hides the standard toolbar entries and adds
 * custom seal buttons according to IsCA. OpenFile opens a file and records its path, which Save
 * later reuses. The custom buttons' numeric IDs come back through OnToolsClick and are routed to
 * one of three seal handlers. All of these members share the m_Sig add-in object and the FilePath
 * string.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using DALMELIO.Core;
using DALMELIO.Core.Controls;

using DALMELIO.Extension.MidaDor.Util;

namespace DALMELIO.Extension.MidaDor.Plugin.Controls
{
    /// <summary>
    /// iWeb PDF阅读器
    /// </summary>
    #region 2018年自研阅读器

    public class iWebPDF2018 : UserControl
    {
        public iWebPDF2018(bool isCA)
        {
            // InitializeComponent must run first because it creates the ActiveX controls that the
            // following lines configure.
            InitializeComponent();
            // This overrides the field initializer's value of true. It has to be set before the
            // toolbar block, because both the AppendToolsEx branch and EnableUserTools read it.
            IsCA = isCA;
            // The helper control gets an authorization code from commonCryptoHelper. It sits on
            // the hidden panel1 and has no visible part in the UI.
            this.axiWebAssist1.SetParamByName("AUTHORIZECODE", commonCryptoHelper.CAUTHCODE);
            // The certificate control is configured by key/value pairs: first the same
            // authorization code, then a server URL, both from commonCryptoHelper.
            axRS_CertSafe1.RS_ConfigParameters("authCode", commonCryptoHelper.CAUTHCODE);
            axRS_CertSafe1.RS_ConfigParameters("rsigncloud", commonCryptoHelper.CPostServerURL);

            // This fetches the add-in object from the viewer's COM add-in collection by key. The
            // `as` cast gives null when the object is not that type, and the toolbar setup below
            // runs only when the cast succeeds.
            m_Sig = axSPApplication1.COMAddins["KingGrid.iWebPDF2015"].Object as DigitalSignatureAddinLib.SPDigitalSignature;
            if (m_Sig == null)
            {
                // When the add-in is missing, only a failure message is shown and m_Sig stays
                // null.
                DALMELIO.Core.Controls.MessageBox.MessageInfo.ShowFailInfo("将无法使用！请确保已成功安装驱动程序");
            }
            else
            {
                #region 初始化工具栏
                // These viewer options hide the tab bar and navigation bar, turn off history and
                // show pages continuously. The add-in's own menus, signature panel and annotation
                // panel are hidden as well.
                axSPApplication1.Options.TabBarVisible = false;
                axSPApplication1.Options.DocumentsLayout = iStylePDF.SPDocumentLayout.spContinuous;//连续页面显示
                axSPApplication1.Options.HistoryEnabled = false;
                axSPApplication1.Options.NavBarVisible = false;
                m_Sig.ShowMenus = false;
                m_Sig.ShowSigns = false;
                m_Sig.ShowPostil = false;

                // The IDs "10", "11" and "12" passed to AppendToolsEx are the values OnToolsClick
                // later receives as e.nIndex. CA mode adds one media-seal button, and other mode
                // adds the two phone-scan buttons.
                if (IsCA)
                {
                    m_Sig.AppendToolsEx("10", "介质盖章", "iVBORw0KGgoAAAANSUhEUgAAABgAAAAYCAYAAADgdz34AAAAGXRFWHRTb2Z0d2FyZQBBZG9iZSBJbWFnZVJlYWR5ccllPAAAAyZpVFh0WE1MOmNvbS5hZG9iZS54bXAAAAAAADw/eHBhY2tldCBiZWdpbj0i77u/IiBpZD0iVzVNME1wQ2VoaUh6cmVTek5UY3prYzlkIj8+IDx4OnhtcG1ldGEgeG1sbnM6eD0iYWRvYmU6bnM6bWV0YS8iIHg6eG1wdGs9IkFkb2JlIFhNUCBDb3JlIDUuNi1jMTM4IDc5LjE1OTgyNCwgMjAxNi8wOS8xNC0wMTowOTowMSAgICAgICAgIj4gPHJkZjpSREYgeG1sbnM6cmRmPSJodHRwOi8vd3d3LnczLm9yZy8xOTk5LzAyLzIyLXJkZi1zeW50YXgtbnMjIj4gPHJkZjpEZXNjcmlwdGlvbiByZGY6YWJvdXQ9IiIgeG1sbnM6eG1wTU09Imh0dHA6Ly9ucy5hZG9iZS5jb20veGFwLzEuMC9tbS8iIHhtbG5zOnN0UmVmPSJodHRwOi8vbnMuYWRvYmUuY29tL3hhcC8xLjAvc1R5cGUvUmVzb3VyY2VSZWYjIiB4bWxuczp4bXA9Imh0dHA6Ly9ucy5hZG9iZS5jb20veGFwLzEuMC8iIHhtcE1NOkRvY3VtZW50SUQ9InhtcC5kaWQ6NjJEMUM1QzNEMDczMTFFOTlDMzlGNTI3Mzg4QTYzRjgiIHhtcE1NOkluc3RhbmNlSUQ9InhtcC5paWQ6NjJEMUM1QzJEMDczMTFFOTlDMzlGNTI3Mzg4QTYzRjgiIHhtcDpDcmVhdG9yVG9vbD0iQWRvYmUgUGhvdG9zaG9wIENDIDIwMTcgKFdpbmRvd3MpIj4gPHhtcE1NOkRlcml2ZWRGcm9tIHN0UmVmOmluc3RhbmNlSUQ9InhtcC5paWQ6RUVDQ0JGNTRCMUQ5MTFFOTg5RTM5RDMzMjlFOTY0MjIiIHN0UmVmOmRvY3VtZW50SUQ9InhtcC5kaWQ6RUVDQ0JGNTVCMUQ5MTFFOTg5RTM5RDMzMjlFOTY0MjIiLz4gPC9yZGY6RGVzY3JpcHRpb24+IDwvcmRmOlJERj4gPC94OnhtcG1ldGE+IDw/eHBhY2tldCBlbmQ9InIiPz41Mn6ZAAAF8klEQVR42rRVWWxUZRg9d5t9OkvplM600GUKFOwCBVt2DUbAgCj6wIMat2jE5UF51QfRxKgPxuiTEfUNE5UAJjYqBYSylKVD25luTGc6TDudzrRzZ70zd/WfEk0kEHzQL7m5y3//79zvnPN9l9I0EeHgdBc/t7BXLAob86D0Dh0TtzBav91ZPb6keflJULQMEvmCBkZTwbA0oKOgiSqg0VBlBVcHrmN0NIhtW7ZiRYsHQh6LwU5GEnsnRiMnYqoRMaoCHEPh1kyJHNn9XuMYttzw36p1VBxvXNPyhW1p1RhFMZBK+NfBKpnM+67V9ZjOO7GvzoL+KQXjtIhEpRFjOeBKIVbXlgm9sXH22hstLuPRmgdWHXa5qwPlzSUNoO4DQIuahmWMilQsjq8uZZEUJJRkGXNHP4Lov4iYoKG/sg2n6rfjTI47MHD2on+g7/on5eR6A6FKu08FtF4fKclqxzbjLF66RmMka8LKOj0U1xro50chjpyAVFWD1HNvoa9hEwRhGp7QtUN8cm5n28buA5Uue0DM09C0uyPRHKUbymkMbIyCr9fNosnJwT8lwrVjL1g5D5NSAE1piB/7CjWMhkmrB5MbdiHMVrSeO9k7OBOO7tWZKTAMc1cQOpvKT6Tmk7A0roJOKuBIWwjd9SwmImnYOx+FY+1OYhQNo998iPlAP1pbyS6DDvH1m8CvbGYu/X7pxMjQzedMRsMiyJ1BhUOx6qlwKNrZ1cYmU3mkR8cwq3L4OLUKMc6OFid5ae4m5MwE0kM3oEMG214+BFutE0YzcevQBKyBCXA27vlEgv9u8+at8K5Y+rdNaZfLEQeMxyOhEDzVNrhaO2Aq5fCO3oeHzXGkhRyc9V607t+NzieeQWFmDqXsAiptgI0FLGubES8VEA8vfJtO5579y1Vl8PJBFUnz+AZGV0tqxt/d1Q5RVDCfKsB/+RppoBJml7cjavZAx0pwLTXC5QCKczKE5DREPgUEIygkk3B7alFbVwWD0fx4dbX9pCKztymaiWZAk+a64Rv8/IG25jdNZg6KWES6oOLKhWEwBR7GFV6kFBZ6yDDpWegUCZwgwKAoYA0cihQNmQhc1mF4cHKQ57PtOh2LsubU2dOXYTKZEL01A0lWfLse29qeSqXIIgVBknDhXABqKolHdm6AQiuQ8goEWcVCRoRYFMFns+DTOcK5AIvZDJ1e16tp6g5FUcGyDKhfe/oWkUwmI8bHJivtDkto05Z11tQCKV/RMM/nyUkDx1G4cnkEQkFAsVSEStZY8pUssXftsiXweuuRJNSR5utp72jeLZcUGEhOatAXRrkdWZaUBBUj/pvtBqPet7LFjTSfgUIGGac3oOeX8+Rag9OpB10W16KHKAmQyGCyWC3kA1icPXsedqubf+ftt19zLjEeLWvAfHD4Q1RUmGE2G+B02NDU3BCfjt7yzcXnD1S5bFBJdbHZBAp5ES++sg9ut50AL2B8fBiZdAY2mx2ypGBhPoVjP/0IvZ41pHnhabEoUcvqPWeoe7X4H6cHXkwk4197vcuQ4nlSWQRPPrUDS2uq8NtvvXj1lZfR5G3EwYOvIxabAU0zsFqtpCIJLEeD0oxkveV7SlPvAKAWGYOmAOfPDx+MToe/bGiogUzoyWRyWLuuBZIilF1HRgiLklha3GAmAhNxy6RgbCyAy/0XkEiWCJByBwAZkKoIFAqEZzvQd+76C5Gp2JG2Di9CwXgyHI7qNnQ3VkiyAId9Sdl5mAwG4Q8EcOb0aQSDE5iaii6m8ni89wCQAJ5X4KgkNiP3x3449ZDPN1hrtVb8uGZ1u01Bus9soRqnIkF8+uln8A8H/pGioWElHtzQfWnPnn3n2HvNcYpQpci3ry1W8xlVVaCQB41NdQLL1XYGRgJXe3p+b7qdnMPmTduFru6un7dv3dnbsW7NxVwue8PusIK93y9PJRop5Y4lNqZpGtlsDssbqvhkIrm+ztPa+967HYGWVZ1H3O7lQ94V7kQlSbrApxEOT6K6WI17uui/Chr/c/zvAH8KMACMeNaq9T6TUQAAAABJRU5ErkJggg==");
                }
                else
                {
                    m_Sig.AppendToolsEx("11", "手机扫码盖章", "iVBORw0KGgoAAAANSUhEUgAAABgAAAAYCAYAAADgdz34AAAAGXRFWHRTb2Z0d2FyZQBBZG9iZSBJbWFnZVJlYWR5ccllPAAAAyZpVFh0WE1MOmNvbS5hZG9iZS54bXAAAAAAADw/eHBhY2tldCBiZWdpbj0i77u/IiBpZD0iVzVNME1wQ2VoaUh6cmVTek5UY3prYzlkIj8+IDx4OnhtcG1ldGEgeG1sbnM6eD0iYWRvYmU6bnM6bWV0YS8iIHg6eG1wdGs9IkFkb2JlIFhNUCBDb3JlIDUuNi1jMTM4IDc5LjE1OTgyNCwgMjAxNi8wOS8xNC0wMTowOTowMSAgICAgICAgIj4gPHJkZjpSREYgeG1sbnM6cmRmPSJodHRwOi8vd3d3LnczLm9yZy8xOTk5LzAyLzIyLXJkZi1zeW50YXgtbnMjIj4gPHJkZjpEZXNjcmlwdGlvbiByZGY6YWJvdXQ9IiIgeG1sbnM6eG1wTU09Imh0dHA6Ly9ucy5hZG9iZS5jb20veGFwLzEuMC9tbS8iIHhtbG5zOnN0UmVmPSJodHRwOi8vbnMuYWRvYmUuY29tL3hhcC8xLjAvc1R5cGUvUmVzb3VyY2VSZWYjIiB4bWxuczp4bXA9Imh0dHA6Ly9ucy5hZG9iZS5jb20veGFwLzEuMC8iIHhtcE1NOkRvY3VtZW50SUQ9InhtcC5kaWQ6OEI4MjJGQzNEMDcyMTFFOTgwRDJBQjg2N0IwRDZDODAiIHhtcE1NOkluc3RhbmNlSUQ9InhtcC5paWQ6OEI4MjJGQzJEMDcyMTFFOTgwRDJBQjg2N0IwRDZDODAiIHhtcDpDcmVhdG9yVG9vbD0iQWRvYmUgUGhvdG9zaG9wIENDIDIwMTcgKFdpbmRvd3MpIj4gPHhtcE1NOkRlcml2ZWRGcm9tIHN0UmVmOmluc3RhbmNlSUQ9InhtcC5paWQ6NjhGQTZGQ0RCMUQ4MTFFOUJGMDVBRjUzNDNGQjA0OEQiIHN0UmVmOmRvY3VtZW50SUQ9InhtcC5kaWQ6NjhGQTZGQ0VCMUQ4MTFFOUJGMDVBRjUzNDNGQjA0OEQiLz4gPC9yZGY6RGVzY3JpcHRpb24+IDwvcmRmOlJERj4gPC94OnhtcG1ldGE+IDw/eHBhY2tldCBlbmQ9InIiPz5sO1dTAAAEAUlEQVR42pxWW0gcVxj+ZmZn9trsLatxo22kS5WAmDRg89antD4UFJEEZbcPfZCCKWL75ENBaCD1JWIr9EEIaalSFURBJVupqReoqNRE6ypJcVWKG6q4l+519jI958jKJt0trgcOzDnzz//9338dTlEUZNeNL34eFnj+g5f+WCKSSCk8x+Esi6kgomUmjVqrFgLhRLrf8039A/pOlSvIgbsdCMt45/IFvGXTIZnKnAlAEDik0gp+3/FDTmbMBkn4hFz/F+A4LAc0Im8a7LyJUpMaxa4vB//At1PPcaVU/3f2js8VSGUyMOpFvKFV4TzrklmNdEahLlPyAlCfJwnVcDx1LoCYnGY6kBO6vKbqtSLi0TAePvoBT589gySKECUJn929C5E89/X1IRaPI51Oo7qqCk6XExetF/OC8nkBJB6L87+ivb0dSVkGzbSpyUkMDQ1hfHwcIyMjyBDl6WQSnZ2dmJiYKMiqoLMPj47Q0NDAttfrhdPphNvtRjQaxejoKNbX16HT6SCnUvD7A8UD8DyPJLHQYrFAo9FAJkyy95FIBA6Hg51l4ipSOwUBCr6xWMyYnp7GxsYGDg8P0dXVBY4EkMago6MDu7u72N7exk/DwzCZTcUxCMbSuFX/EWZnZ7G8vIxgMIi2tjY0NjYyELvdjlAoBJ/Px9zV3NxcHANJxeGl7wCTJLDhcJi5anV1lVlM47GwsIDNzU00NTUxRo/dj4tjoBV5TM0/QW9vL+bm5mCz2dDT04OxsTFUVlaiv7+fyXk8HmxvbcH5sQv1H9YXF+Q0KbjW1lasra1hZ2eH+Z3GJBaLYWBggDGbmZlB7fXruHP7TvFZlCFtgwa4paWFZdLKygrLHlpc9OxyuVBXV4c4yaKSkpLiAGgPvXq1Gvv7++ju7obRaMTi4iKrYJqmb1ZU4Ov79/Hb0hJ8Bwf46t49xvbMAIFIErXvvod1wmBvb48pVavVqKmpQYoUliAIqL12DRlS4bTSrVbr2RjQD0TS2yXhpFtVlJez/UqGkayhS51HqUYSiI7/SVOVwDPro6QrnmcdhWTQouYKMTDrJQSjMpwPlvB2mZ5l0smkA0SVgIPjGI7+SaDCqoPZIJI+dDLxaKtIJDNYeXGMKzY9ckftazFQYDFI2PorhJU/j08t4cmTPyLjhsOCW7WlGJzfg4+AGUhbz850qrPMrIVaUpHxmckPQGXpbC0xanApp71Q65Lko6HPb8JRZkB1+QV8+t0qquwGNqBOa4cEIFd5vlZhOgFSmHB206GuJ2P0+9ldeAg795qPMKUuelUud3oWYjDBc8r7CrgE89fpKAUuW7R49MSLh794oSatxE7OMrH+tR8bieyIwuHH7MW/AgwA6kvATjmjk/AAAAAASUVORK5CYII=");
                    m_Sig.AppendToolsEx("12", "手机扫码换章", "iVBORw0KGgoAAAANSUhEUgAAABgAAAAYCAYAAADgdz34AAAAGXRFWHRTb2Z0d2FyZQBBZG9iZSBJbWFnZVJlYWR5ccllPAAAAyZpVFh0WE1MOmNvbS5hZG9iZS54bXAAAAAAADw/eHBhY2tldCBiZWdpbj0i77u/IiBpZD0iVzVNME1wQ2VoaUh6cmVTek5UY3prYzlkIj8+IDx4OnhtcG1ldGEgeG1sbnM6eD0iYWRvYmU6bnM6bWV0YS8iIHg6eG1wdGs9IkFkb2JlIFhNUCBDb3JlIDUuNi1jMTM4IDc5LjE1OTgyNCwgMjAxNi8wOS8xNC0wMTowOTowMSAgICAgICAgIj4gPHJkZjpSREYgeG1sbnM6cmRmPSJodHRwOi8vd3d3LnczLm9yZy8xOTk5LzAyLzIyLXJkZi1zeW50YXgtbnMjIj4gPHJkZjpEZXNjcmlwdGlvbiByZGY6YWJvdXQ9IiIgeG1sbnM6eG1wTU09Imh0dHA6Ly9ucy5hZG9iZS5jb20veGFwLzEuMC9tbS8iIHhtbG5zOnN0UmVmPSJodHRwOi8vbnMuYWRvYmUuY29tL3hhcC8xLjAvc1R5cGUvUmVzb3VyY2VSZWYjIiB4bWxuczp4bXA9Imh0dHA6Ly9ucy5hZG9iZS5jb20veGFwLzEuMC8iIHhtcE1NOkRvY3VtZW50SUQ9InhtcC5kaWQ6RTcxMjBBNzBEMDcyMTFFOUIzQTZFNTkzMkQyOEExMzMiIHhtcE1NOkluc3RhbmNlSUQ9InhtcC5paWQ6RTcxMjBBNkZEMDcyMTFFOUIzQTZFNTkzMkQyOEExMzMiIHhtcDpDcmVhdG9yVG9vbD0iQWRvYmUgUGhvdG9zaG9wIENDIDIwMTcgKFdpbmRvd3MpIj4gPHhtcE1NOkRlcml2ZWRGcm9tIHN0UmVmOmluc3RhbmNlSUQ9InhtcC5paWQ6MURDNUM4QUVCMURCMTFFOTk5MEM4MjVCQkZCOTIyMEQiIHN0UmVmOmRvY3VtZW50SUQ9InhtcC5kaWQ6MURDNUM4QUZCMURCMTFFOTk5MEM4MjVCQkZCOTIyMEQiLz4gPC9yZGY6RGVzY3JpcHRpb24+IDwvcmRmOlJERj4gPC94OnhtcG1ldGE+IDw/eHBhY2tldCBlbmQ9InIiPz5PqCfKAAAE8ElEQVR42rRVW2wUVRj+5rIzs8su7fa6S5WtVKASAtJEhMQ0gqjRkEaMMZjGKCHRqNFIFImhib6QGB7xjSBB8N1rEAyGFyIx0UAMcjGsrS290pZ22+7s7FyO35lZGrZye/FPTmbmn//8l+//zn+Unp4eQ1GUg1xdQogYAB/3LybXOPd9wv2HpWKilMCzLVfRteE0UEhB548vqd9Oo9f5nJKbFEXACzR4vgbw/S5SiCneWlXFF3x3VUUcK3k65lxzfp8MsN33/af5PMUFGmGSWViqj9pFM0Cg3tm9UGhrnYirXkdMDfbMuuaxpkQR67O9DBeLAjBzm46nNFVARp9x4lheN4rO1itYVT8ClI07eQcMF6fyq/FdfvUVKFhiagE+fOwn5GrlPisKEFnCtMs6rJiLl9efQ0fz31SVASdRxz8Jfni3jcFqt6494406VvbXgRXKro3HG3MNQzEUah2kihMMGgYIZaZsYtOyPDraL7BTKcBOfQYV3fyViqLdRiR8Ntyda86mu1f9pltW8Q/uM6EKm85/gKe9FwZwCE02NYMnlvYxUg3z1T5mYXvuySE1INZsqO7C4kIxmQmbqwVp2OYbcLTpqAJZCptq+Uy0yE2++pLULYQcst8WmbVIk/SIdC7t5/gs6dWMIwEQ916chyigwvNU6Fpo5FQFkKoYFSkdXm8RN34ehzNgh7rEyiTqNjUA9STDlBvZKlF/EChlvbpplSUWHDaDyqSO8aPXMPHtCPS0ASNjQJQDjH8zQt0osm/mkHyynv0rR0Ei8fR74yw5pmF4fx5jx8ew9INlSD/FjGvIc18gmCzj+tFB5HuuoG3fSiS3NEaVzJF4qgL9vgYCjQM/QNve5Uh2NQM36GDMieITtub97VCI0ODnfWhrjcMveDBzZDcrVO/qWFQW4Wn5lNltJgSDJVKzgqBG6KZdzHw1hDT7kFiRwNX3L2HyxHUgHZs/aBH8bIouaXerSAeWiqnvR6GyoYufayI0egQByw//axqmfhyFzcCaqcK+5iCzLB7CdxPhMM8yB5siXyWfRYWCdTHY56dx7UAv+rn6dv2J4u/TIZtCIQSkHx4kdI0vZODNemja2oDam32oBEiYmj8158Zx5OJ6uB5Li5EJcQ0+cR46NACfts3bMjBaLMyem44oq1R47EaZprtbsPLwo2h5K1ell8MuUFVl22LduXh6YDlKHNPvbDg5h1gC7iUbRrOJzLrFKDDztoNrImgm3WpaJzUE/TY8MspoZXNLAW6eI62zs7OfXweEwOa47r7y12T21Y6mwcdrjUlLTyZQQ0om19Vg/OsRFH65gfSWhqiBatQfecD84RLyH13k4SuF9iF0kYxJMI+wikFeGu96QpV9cAMFbqXzzMYPG/vQvnb07b2MqzvOo64rA5NwCeJfyhcxweCxrIXs262cAeLWgwaFV2Z4yRTKcfDSwA7O80fSEydhJ5+Zny0sD/UmxLiD4UP9mLs0C5PQCU/AGXVQszGN5tce4IxivoQprC6SC9E09XWkDAc7V59FrnGYB6s2XT1CuGGC44kOlux+WG4gDJXgpCYMNaq02rmUuCqpKa/I51svI5f9h7dsvaRp73/uYhlEHrAC0XOCqCq5SrfoqpyHVM+r8qJprxvDuhbeYs4iOctpKPbS4vJdT/fCtdAGYph+ditCCPyf8q8AAwA4qQtHG4/WhwAAAABJRU5ErkJggg==");
                }
                // The custom seal buttons start disabled. OpenFile enables them only for a
                // document opened with readOnly false.
                EnableUserTools(false);

                // Standard toolbar entries are looked up by their displayed name and each is
                // passed the same state value 2. This group covers opening, saving, save-as and
                // closing documents.
                m_Sig.EnableTools("打开文档", 2);
                m_Sig.EnableTools("全部保存", 2);
                m_Sig.EnableTools("保存文档", 2);
                m_Sig.EnableTools("另存为", 2);
                m_Sig.EnableTools("关闭文档", 2);

                // The annotation and drawing tools are switched the same way, by name, with the
                // value 2.
                m_Sig.EnableTools("附注", 2);
                m_Sig.EnableTools("打字机工具", 2);
                m_Sig.EnableTools("高亮文本工具", 2);
                m_Sig.EnableTools("删除线文本工具", 2);
                m_Sig.EnableTools("下划线文本工具", 2);
                m_Sig.EnableTools("箭头工具", 2);
                m_Sig.EnableTools("线条工具", 2);
                m_Sig.EnableTools("矩形工具", 2);
                m_Sig.EnableTools("椭圆形工具", 2);
                m_Sig.EnableTools("插入图片戳记", 2);
                m_Sig.EnableTools("插入戳记模型", 2);

                // The two review entries are switched off by name in the same way.
                m_Sig.EnableTools("全文批阅", 2);
                m_Sig.EnableTools("批阅选项", 2);
                #endregion

                // The floating-point state is reset only after all add-in setup calls have run.
                // _fpreset reinitializes the C runtime floating-point package, and ResetFPCR then
                // applies a fixed control word.
                _fpreset();
                ResetFPCR();
            }
            
        }

        /// <summary>
        /// Both imports bind to the Visual C++ 2013 runtime with the cdecl convention. If that DLL
        /// cannot be loaded, the first call throws DllNotFoundException.
        /// </summary>
        [DllImport("msvcr120.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int _fpreset();
        [DllImport("msvcr120.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int _controlfp(int n, int mask);
        /// <summary>
        /// Calls _controlfp with a fixed new value and mask and ignores the returned control word.
        /// </summary>
        internal void ResetFPCR()
        {
            _controlfp(0x0009001f, 0xfffff);
        }

        /// <summary>
        /// The ID string chosen depends on IsCA. Non-CA mode passes "11;12" as a single
        /// semicolon-separated list, so both phone-scan buttons switch together.
        /// </summary>
        private void EnableUserTools(bool value)
        {
            if (IsCA)
                m_Sig.EnableUserTools("10", value);
            else
                m_Sig.EnableUserTools("11;12", value);
        }

        //获取PDF文件是单CA盖章还是混合盖章
        private bool IsCA = true;

        //打开阅读器
        public bool OpenFile(string filePath, bool readOnly)
        {
            // FilePath is assigned before Open is attempted, so it keeps the new path even when
            // Open throws.
            try
            {
                FilePath = filePath;
                // Seal buttons are enabled exactly when the document is not read-only. For
                // example, readOnly true gives EnableUserTools(false).
                EnableUserTools(!readOnly);
                axSPApplication1.Documents.Open(FilePath);
                // Marks are shown only after a successful Open, because a throwing Open skips this
                // line.
                m_Sig.ShowMarks = true;
                return true;
            }
            catch (Exception err)
            {
                // Failures are logged together with the requested path, and the caller gets false
                // instead of the exception.
                GEB7Logger.Error("iWebPDF2018 Open Exception:filePath= " + filePath, err);
                return false;
            }
        }

        //关闭阅读器
        public bool Close()
        {
            // Closes every document in the viewer, not only the one opened through OpenFile. It
            // always returns true.
            axSPApplication1.Documents.CloseAll(true);
            return true;
        }

        //重新加载阅读器
        public bool ReLoad()
        {
            // Does nothing and reports success.
            return true;
        }

        //保存加盖印章的数据
        public bool Save()
        {
            // Writes the active document back to the path recorded by OpenFile, but only while the
            // add-in reports isOpen as 1. The method returns true whether or not anything was
            // saved.
            if(m_Sig.isOpen == 1)
                axSPApplication1.Documents.ActiveDocument.Save(FilePath);
            return true;
        }

        //阅读器文档跳转
        public bool GoToPage(int page)
        {
            // The page number is handed straight to the add-in without a range check, and the
            // method returns true.
            m_Sig.CurPage = page;
            return true;
        }

        //定位到某个书签
        public bool GoTo(object outline)
        {
            // The argument is cast to Outline and its page field becomes the current page. This is
            // the same jump GoToPage performs.
            int page = (outline as Outline).page;
            m_Sig.CurPage = page;
            return true;
        }

        //打印文档
        public bool Print()
        {
            // Does not print itself. It shows a message pointing the user to the toolbar's print
            // button and still returns true.
            System.Windows.Forms.MessageBox.Show("请使用工具栏打印功能！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return true;
        }
        //获取盖章数
        public int GetSealCount()
        {
            // The count is read directly from the add-in on each call and is not cached.
            return m_Sig.SignatureCount();
        }

        /// <summary>
        /// Set by OpenFile and read by Save, so Save writes to the last path passed to OpenFile.
        /// </summary>
        string FilePath;
                
        #region 盖章

        /// <summary>
        /// Declared as the add-in interface but assigned from the concrete add-in class in the
        /// constructor. Every member except Close, ReLoad and Print works through it.
        /// </summary>
        DigitalSignatureAddinLib.ISPDigitalSignature m_Sig;

        /// <summary>
        /// Raised by the viewer when a custom toolbar button is clicked.
        /// </summary>
        private void axSPApplication1_OnToolsClick(object sender, AxiStylePDF._ISPApplicationEvents_OnToolsClickEvent e)
        {
            // Each case matches an ID added by AppendToolsEx. Other indices fall through the
            // switch with no action. The handlers are called with null arguments, which they never
            // read.
            switch (e.nIndex)
            {
                case 10:
                    btnCA_Click(null, null);
                    break;
                case 11:
                    btnQRSign_Click(null, null);
                    break;
                case 12:
                    btnQRSignChanged_Click(null, null);
                    break;
            }
        }

        /// <summary>
        /// Media-seal flow. It requires a hardware key to be present.
        /// </summary>
        private void btnCA_Click(object sender, EventArgs e)
        {
            try
            {
                // Without a hardware key, the user gets an error prompt and no signing state is
                // changed.
                if (!m_Sig.HasHardKey())
                {
                    System.Windows.Forms.MessageBox.Show("未检测到介质CA锁，请插入！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                // Order matters: the previous authentication is logged out and fields are cleared
                // before SignByCalibrary is set to "1". Only then is the signing dialog opened, so
                // it starts from a clean parameter state.
                m_Sig.KGLogoutByiWebAuth();
                m_Sig.ClearFieldByName();
                m_Sig.SetSignatureParam("SignByCalibrary", "1", "");
                m_Sig.ShowSignDlg(1);
            }
            catch (Exception ex)
            {
                // Any exception from the add-in is logged and shown by its message, and nothing is
                // rethrown.
                GEB7Logger.Error("iWebPDF2018 CA锁签章异常", ex);
                System.Windows.Forms.MessageBox.Show(ex.Message, "CA锁签章异常");
            }
        }

        //手机盖章
        private void btnQRSign_Click(object sender, EventArgs e)
        {
            try
            {
                // The phone-scan flow requires the opposite condition from the media flow: the
                // hardware key must be removed.
                if (m_Sig.HasHardKey())
                {
                    System.Windows.Forms.MessageBox.Show("请先拔出介质CA锁，再执行扫码盖章！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                // Fields are cleared first so that only the SignByCalibrary value "0" and the two
                // field values set next reach the dialog. Unlike the media flow and the
                // change-seal flow, this path does not log out first.
                m_Sig.ClearFieldByName();
                m_Sig.SetSignatureParam("SignByCalibrary", "0", "");
                m_Sig.SetFieldByName("ruizhengtong", "true");
                m_Sig.SetFieldByName("title", "电子签章系统");
                m_Sig.ShowSignDlg(1);
            }
            catch (Exception ex)
            {
                GEB7Logger.Error("iWebPDF2018 手机签章异常", ex);
                System.Windows.Forms.MessageBox.Show(ex.Message, "手机签章异常");
            }
        }
        //手机换章
        private void btnQRSignChanged_Click(object sender, EventArgs e)
        {
            try
            {
                // Same hardware-key check as the phone-seal flow.
                if (m_Sig.HasHardKey())
                {
                    System.Windows.Forms.MessageBox.Show("请先拔出介质CA锁，再执行扫码换章！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                // This KGLogoutByiWebAuth call is the only difference from btnQRSign_Click. The
                // remaining parameter setup is identical.
                m_Sig.KGLogoutByiWebAuth();
                m_Sig.ClearFieldByName();
                m_Sig.SetSignatureParam("SignByCalibrary", "0", "");
                m_Sig.SetFieldByName("ruizhengtong", "true");
                m_Sig.SetFieldByName("title", "电子签章系统");
                m_Sig.ShowSignDlg(1);
            }
            catch (Exception ex)
            {
                // Errors are handled the same way as in the other seal handlers: they are logged
                // and shown, not rethrown.
                GEB7Logger.Error("iWebPDF2018 手机换章异常", ex);
                System.Windows.Forms.MessageBox.Show(ex.Message, "手机换章异常");
            }
        }

        #endregion

        #region 组件代码

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Disposes the components container when disposing is true, then lets the base class
        /// dispose its child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the control tree and restores each ActiveX control's saved state from resources
        /// through OcxState. The hidden top panel1 holds the two helper controls, and the viewer
        /// fills the remaining area. The viewer's OnToolsClick event is wired here, and the
        /// constructor's toolbar IDs depend on it.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(iWebPDF2018));
            this.panel1 = new System.Windows.Forms.Panel();
            this.axiWebAssist1 = new AxiWebAssistLib.AxiWebAssist();
            this.axRS_CertSafe1 = new AxRS_CertSafeLib.AxRS_CertSafe();
            this.axSPApplication1 = new AxiStylePDF.AxSPApplication();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.axiWebAssist1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.axRS_CertSafe1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.axSPApplication1)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.axiWebAssist1);
            this.panel1.Controls.Add(this.axRS_CertSafe1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Margin = new System.Windows.Forms.Padding(2);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(1211, 35);
            this.panel1.TabIndex = 1;
            this.panel1.Visible = false;
            // 
            // axiWebAssist1
            // 
            this.axiWebAssist1.Enabled = true;
            this.axiWebAssist1.Location = new System.Drawing.Point(840, -1);
            this.axiWebAssist1.Name = "axiWebAssist1";
            this.axiWebAssist1.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axiWebAssist1.OcxState")));
            this.axiWebAssist1.Size = new System.Drawing.Size(24, 30);
            this.axiWebAssist1.TabIndex = 3;
            // 
            // axRS_CertSafe1
            // 
            this.axRS_CertSafe1.Enabled = true;
            this.axRS_CertSafe1.Location = new System.Drawing.Point(883, 3);
            this.axRS_CertSafe1.Name = "axRS_CertSafe1";
            this.axRS_CertSafe1.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axRS_CertSafe1.OcxState")));
            this.axRS_CertSafe1.Size = new System.Drawing.Size(31, 26);
            this.axRS_CertSafe1.TabIndex = 2;
            this.axRS_CertSafe1.Visible = false;
            // 
            // axSPApplication1
            // 
            this.axSPApplication1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.axSPApplication1.Enabled = true;
            this.axSPApplication1.Location = new System.Drawing.Point(0, 35);
            this.axSPApplication1.Name = "axSPApplication1";
            this.axSPApplication1.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axSPApplication1.OcxState")));
            this.axSPApplication1.Size = new System.Drawing.Size(1211, 435);
            this.axSPApplication1.TabIndex = 2;
            this.axSPApplication1.OnToolsClick += new AxiStylePDF._ISPApplicationEvents_OnToolsClickEventHandler(this.axSPApplication1_OnToolsClick);
            // 
            // iWebPDF2018
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.axSPApplication1);
            this.Controls.Add(this.panel1);
            this.Name = "iWebPDF2018";
            this.Size = new System.Drawing.Size(1211, 470);
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.axiWebAssist1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.axRS_CertSafe1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.axSPApplication1)).EndInit();
            this.ResumeLayout(false);

        }
        /// <summary>
        /// Docked at the top and hidden, so its two helper controls never appear on screen.
        /// </summary>
        private System.Windows.Forms.Panel panel1;
        /// <summary>
        /// The viewer control itself. The add-in, m_Sig, is obtained from its COMAddins collection.
        /// </summary>
        private AxiStylePDF.AxSPApplication axSPApplication1;
        private AxRS_CertSafeLib.AxRS_CertSafe axRS_CertSafe1;
        private AxiWebAssistLib.AxiWebAssist axiWebAssist1;

        #endregion
    }
    #endregion
}
