/*
 * Holds the Spanish text the desktop screens show, as compile-time string constants grouped in
 * regions by a three-letter screen prefix, plus the nested Window enum. No code runs here. Callers
 * read the constants directly, pass the ones with numbered placeholders to string.Format, and join
 * the fragment constants (suffixes _0, _1, _2 and so on) into longer sentences. Because they are
 * public const, each value is copied into every referencing assembly at compile time, so an edited
 * text shows up there only after those assemblies are rebuilt. Several regions repeat the same
 * wording under different names, and editing one of those constants leaves the others unchanged.
 */
namespace Evvitro.PO.Backend.Constants
{
    /// <summary>
    /// Spanish prompts and messages for the desktop screens; the placeholders must line up with the
    /// arguments given to string.Format.
    /// </summary>
    public static class WPF
    {
        /// <summary>
        /// Sortable timestamp with no separators, usable in file names, e.g. 20240131235959.
        /// </summary>
        public const string FORMATDATE_TOEXPORT = "yyyyMMddHHmmss";
        /// <summary>
        /// Plain label text with no placeholders, like the other labels in this group.
        /// </summary>
        public const string LABEL_NOPRODUCTSELECTED = "Sin producto seleccionado";
        /// <summary>
        /// The wording covers one or many products ("algún(os) producto(s)"), so one text serves
        /// any count of short items.
        /// </summary>
        public const string LABEL_MSG_NOTENOUGHINVENTORY = "No existe suficiente inventario en algún(os) producto(s), favor de revisar.";
        public const string CMB_TEXT_NOTSELECTED = "Sin Seleccionar";
        public const string CMB_TEXT_ALL = "Todos";
        /// <summary>
        /// This text begins with the exact text of CMB_TEXT_ALL, so a StartsWith test against
        /// CMB_TEXT_ALL would match both entries; an exact comparison tells them apart.
        /// </summary>
        public const string CMB_TEXT_ALLCONSOLIDATED = "Todos (Consolidado)";

        #region Mensajes Ajustes de Inventario (ADJ)

        public const string ADJ_MSG_1 = "Debe seleccionar el tipo de ajuste, favor de revisar.";
        public const string ADJ_MSG_2 = "Debe seleccionar un motivo, favor de revisar.";
        public const string ADJ_MSG_3 = "Fecha entrada incorrecta, favor de revisar.";
        /// <summary>
        /// This date rule is the reverse of MTR_MSG_6, TRS_MSG_5 and POS_MSG_2, which ask for a
        /// date on or after today. Here the date must be today or earlier.
        /// </summary>
        public const string ADJ_MSG_4 = "Debe seleccionar una fecha menor o igual a la de hoy, favor de revisar.";
        public const string ADJ_MSG_5 = "Debe seleccionar un almacén, favor de revisar.";
        public const string ADJ_MSG_6 = "Debe seleccionar un producto, favor de revisar.";
        public const string ADJ_MSG_7 = "Debe capturar la cantidad, favor de revisar.";
        /// <summary>
        /// ADJ_MSG_8 and ADJ_MSG_9 cover two separate cases: an entry that is not a number, and a
        /// number that is 0 or below, since the wording asks for a value greater than 0.
        /// </summary>
        public const string ADJ_MSG_8 = "Debe indicar un valor numérico para la cantidad, favor de revisar.";
        public const string ADJ_MSG_9 = "Debe indicar un valor mayor a 0 para la cantidad, favor de revisar.";
        public const string ADJ_MSG_10 = "Debe seleccionar la presentación, favor de revisar.";
        /// <summary>
        /// The entry and exit confirmations differ only in "entrada" versus "salida", and neither
        /// takes arguments.
        /// </summary>
        public const string ADJ_MSG_11_1 = "Estás seguro que deseas continuar con la entrada de inventario?";
        public const string ADJ_MSG_11_2 = "Estás seguro que deseas continuar con la salida de inventario?";
        /// <summary>
        /// {0} is the unit cost, {1} a percent threshold and {2} the last cost; the two-comparison
        /// variants add {3} and {4} for the ideal cost.
        /// </summary>
        public const string ADJ_MSG_11_1_1 = "¿Estás seguro que deseas ingresar el costo unitario de ${0}, porque es menor al {1}% del último costo del producto: ${2}?";
        /// <summary>
        /// In the ADJ_MSG_11_1_x family, _1 and _3 compare only with the last cost (lower, higher),
        /// and _5 and _6 only with the ideal cost (lower, higher). _2, _4, _7 and _8 combine both:
        /// lower/lower, lower/higher, higher/lower and higher/higher.
        /// </summary>
        public const string ADJ_MSG_11_1_2 = "¿Estás seguro que deseas ingresar el costo unitario de ${0}, porque es menor al {1}% del último costo del producto: ${2} y es menor al {3}% del costo ideal del producto: ${4}?";
        /// <summary>
        /// The "$" before each placeholder is literal text, because these are ordinary strings and
        /// not interpolated ones. For example, string.Format(ADJ_MSG_11_1_3, 30, 120, 20) gives
        /// "...costo unitario de $30, porque es mayor al 120% del último costo del producto: $20?".
        /// </summary>
        public const string ADJ_MSG_11_1_3 = "¿Estás seguro que deseas ingresar el costo unitario de ${0}, porque es mayor al {1}% del último costo del producto: ${2}?";
        public const string ADJ_MSG_11_1_4 = "¿Estás seguro que deseas ingresar el costo unitario de ${0}, porque es menor al {1}% del último costo del producto: ${2} y es mayor al {3}% del costo ideal del producto: ${4}?";
        /// <summary>
        /// In the ideal-cost-only variants _5 and _6, {2} is the ideal cost rather than the last
        /// cost, so the third argument changes meaning compared with _1 and _3.
        /// </summary>
        public const string ADJ_MSG_11_1_5 = "¿Estás seguro que deseas ingresar el costo unitario de ${0}, porque es menor al {1}% del costo ideal del producto: ${2}?";
        public const string ADJ_MSG_11_1_6 = "¿Estás seguro que deseas ingresar el costo unitario de ${0}, porque es mayor al {1}% del costo ideal del producto: ${2}?";
        public const string ADJ_MSG_11_1_7 = "¿Estás seguro que deseas ingresar el costo unitario de ${0}, porque es mayor al {1}% del último costo del producto: ${2} y es menor al {3}% del costo ideal del producto: ${4}?";
        /// <summary>
        /// The combined variants need five arguments. Calling string.Format with fewer throws a
        /// FormatException when it reaches the missing index.
        /// </summary>
        public const string ADJ_MSG_11_1_8 = "¿Estás seguro que deseas ingresar el costo unitario de ${0}, porque es mayor al {1}% del último costo del producto: ${2} y es mayor al {3}% del costo ideal del producto: ${4}?";

        /// <summary>
        /// These two cost messages mirror ADJ_MSG_7 and ADJ_MSG_8: one for an empty entry, one for
        /// a non-numeric one.
        /// </summary>
        public const string ADJ_MSG_12 = "Debe capturar el costo unitario, favor de revisar.";
        public const string ADJ_MSG_13 = "Debe indicar un valor numérico para costo unitario, favor de revisar.";

        #endregion

        #region Mensajes Devolución de Producto (DVD)

        /// <summary>
        /// DVD_MSG_1 to DVD_MSG_3 have the same text as ITD_MSG_1 to ITD_MSG_3, but they are
        /// separate constants.
        /// </summary>
        public const string DVD_MSG_1 = "No se encontró el Producto {0}, favor de revisar.";
        public const string DVD_MSG_2 = "El Código de Barras compuesto {0} es incorrecto, favor de revisar.";
        /// <summary>
        /// Takes two arguments, the product as {0} and the batch as {1}. Passing only one throws a
        /// FormatException.
        /// </summary>
        public const string DVD_MSG_3 = "No se encontró el Producto {0}, para el lote {1}, favor de revisar.";

        /// <summary>
        /// The _0, _1 and _2 pieces are joined at run time into one message, with an optional batch
        /// suffix, so spacing at the edges matters.
        /// </summary>
        public const string DVD_MSG_4_0 = " (lote {0})";
        /// <summary>
        /// The edge spacing joins the pieces cleanly. _0 begins with a space, _1 ends with one, and
        /// _2 has a space at both ends, so nothing inserted between or after them needs extra
        /// padding.
        /// </summary>
        public const string DVD_MSG_4_1 = "No puede aceptar ";
        public const string DVD_MSG_4_2 = " debido a que la devolución es de ";
        public const string DVD_MSG_5 = "Estás seguro que deseas cancelar la edición de la devolución?";
        /// <summary>
        /// The {0} value goes between "devolución " and the closing "?".
        /// </summary>
        public const string DVD_MSG_6 = "Estás seguro que deseas continuar con la devolución {0}?";
        public const string DVD_MSG_7 = "Estás seguro que deseas continuar con la devolución a inventario?";

        #endregion

        #region Mensajes Transferencias Recibidas (ITD)

        public const string ITD_MSG_1 = "No se encontró el Producto {0}, favor de revisar.";
        public const string ITD_MSG_2 = "El Código de Barras compuesto {0} es incorrecto, favor de revisar.";
        public const string ITD_MSG_3 = "No se encontró el Producto {0}, para el lote {1}, favor de revisar.";
        public const string ITD_MSG_4_0 = " (lote {0})";
        public const string ITD_MSG_4_1 = "No puede aceptar ";
        /// <summary>
        /// The text matches DVD_MSG_4_2 except for its closing phrase, "cantidad transferida" in
        /// place of "devolución".
        /// </summary>
        public const string ITD_MSG_4_2 = " debido a que la cantidad transferida es de ";
        public const string ITD_MSG_5 = "Fecha de entrada incorrecta, favor de revisar.";
        /// <summary>
        /// {0} is the user and {1} the date. A DateTime argument prints in the current culture's
        /// default format unless the caller formats it first.
        /// </summary>
        public const string ITD_MSG_6 = "Estás seguro que deseas aceptar la transferencia, ya que el movimiento quedará registrado con el usuario: {0}, con fecha de: {1}";
        /// <summary>
        /// Same arguments as ITD_MSG_6. Only the verb changes, to reject instead of accept.
        /// </summary>
        public const string ITD_MSG_7 = "Estás seguro que deseas rechazar la transferencia, ya que el movimiento quedará registrado con el usuario: {0}, con fecha de: {1}";
        public const string ITD_MSG_8 = "Estás seguro que deseas cancelar la edición de la transferencia?";
        /// <summary>
        /// Takes no arguments.
        /// </summary>
        public const string ITD_MSG_9 = "Existen productos donde se acepta menos de lo transferido, estás seguro que deseas continuar?";

        #endregion

        #region Mensajes Reporte Transferencias Recibidas (IBT)

        /// <summary>
        /// The same start/end date pair appears word for word in the TRA, PRO, CXR, POR and TRR
        /// regions.
        /// </summary>
        public const string IBT_MSG_1 = "Fecha inicio incorrecta, favor de revisar.";
        public const string IBT_MSG_2 = "Fecha fin incorrecta, favor de revisar.";

        #endregion

        #region Mensajes Transferencia a Otra Sucursal (MTR)

        /// <summary>
        /// MTR_MSG_1 to MTR_MSG_3 have the same text as TRS_MSG_1 to TRS_MSG_3.
        /// </summary>
        public const string MTR_MSG_1 = "Debe seleccionar un almacén origen, favor de revisar.";
        public const string MTR_MSG_2 = "Debe seleccionar una sucursal destino, favor de revisar.";
        public const string MTR_MSG_3 = "Debe seleccionar un almacén destino, favor de revisar.";
        public const string MTR_MSG_4 = "Debe capturar el Motivo, favor de revisar.";
        public const string MTR_MSG_5 = "Fecha de transferencia incorrecta, favor de revisar.";
        /// <summary>
        /// The transfer date must be today or later, the reverse of the adjustment rule in
        /// ADJ_MSG_4.
        /// </summary>
        public const string MTR_MSG_6 = "Debe seleccionar una fecha de transferencia mayor o igual al día actual, favor de revisar.";
        public const string MTR_MSG_7 = "Debe capturar el Margen de utilidad (%), favor de revisar.";
        public const string MTR_MSG_8 = "Debe indicar un valor numérico para el Margen de utilidad (%), favor de revisar.";
        /// <summary>
        /// The profit margin must stay below 100 percent.
        /// </summary>
        public const string MTR_MSG_9 = "Debe indicar un valor menor a 100 para el Margen de utilidad (%), favor de revisar.";
        public const string MTR_MSG_10 = "Debe cargar al menos un producto, favor de revisar";
        /// <summary>
        /// {0} is the composite barcode that was rejected.
        /// </summary>
        public const string MTR_MSG_11 = "El Código de Barras compuesto {0} es incorrecto, favor de revisar.";
        public const string MTR_MSG_12 = "No existe información para calcular costo total, favor de revisar.";
        public const string MTR_MSG_13 = "Estás seguro que deseas cancelar la creación de la transferencia?";
        public const string MTR_MSG_14 = "Estás seguro que deseas eliminar el producto de la lista?";
        /// <summary>
        /// {0} appears inside the parentheses, after "sucursal".
        /// </summary>
        public const string MTR_MSG_15 = "Producto no encontrado en la sucursal ({0}), favor de revisar.";

        #endregion

        #region Mensajes Reporte Detalle de Transferencias (STD)

        /// <summary>
        /// The same confirmation text appears as SSD_MSG_1 and SPD_MSG_1.
        /// </summary>
        public const string STD_MSG_1 = "Estás seguro que deseas eliminar el detalle de la lista?";

        #endregion

        #region Mensajes Ver detalle o actualizar lote o cantidad aceptada de una Transferencia (TSD)

        /// <summary>
        /// TSD_MSG_1_2 is followed by either TSD_MSG_1_3 for returns or TSD_MSG_1_4 for transfers.
        /// </summary>
        public const string TSD_MSG_1_0 = " (lote {0})";
        /// <summary>
        /// TSD_MSG_1_2 plus TSD_MSG_1_3 gives exactly the text of DVD_MSG_4_2, " debido a que la
        /// devolución es de ".
        /// </summary>
        public const string TSD_MSG_1_1 = "No puede aceptar ";
        public const string TSD_MSG_1_2 = " debido a que la ";
        public const string TSD_MSG_1_3 = "devolución es de ";
        /// <summary>
        /// TSD_MSG_1_2 plus TSD_MSG_1_4 gives exactly the text of ITD_MSG_4_2, " debido a que la
        /// cantidad transferida es de ".
        /// </summary>
        public const string TSD_MSG_1_4 = "cantidad transferida es de ";

        #endregion
        #region Mensajes Ver detalle o actualizar lote o cantidad aceptada de una Orden Produccion (SSD)

        public const string SSD_MSG_1 = "Estás seguro que deseas eliminar el detalle de la lista?";

        #endregion

        #region Mensajes Reporte de Transferencias (TRA)

        public const string TRA_MSG_1 = "Fecha inicio incorrecta, favor de revisar.";
        public const string TRA_MSG_2 = "Fecha fin incorrecta, favor de revisar.";
        /// <summary>
        /// Takes no arguments.
        /// </summary>
        public const string TRA_MSG_3 = "Estás seguro que deseas cancelar la transferencia?";

        #endregion

        #region Mensajes Sugerencia de Transferencias (TRS)

        /// <summary>
        /// TRS_MSG_1 to TRS_MSG_8 follow MTR_MSG_1 to MTR_MSG_9 with the reason message left out.
        /// The reason message moves to TRS_MSG_10, so equal numbers from the two regions are not
        /// the same texts.
        /// </summary>
        public const string TRS_MSG_1 = "Debe seleccionar un almacén origen, favor de revisar.";
        public const string TRS_MSG_2 = "Debe seleccionar una sucursal destino, favor de revisar.";
        public const string TRS_MSG_3 = "Debe seleccionar un almacén destino, favor de revisar.";
        public const string TRS_MSG_4 = "Fecha de transferencia incorrecta, favor de revisar.";
        public const string TRS_MSG_5 = "Debe seleccionar una fecha de transferencia mayor o igual al día actual, favor de revisar.";
        public const string TRS_MSG_6 = "Debe capturar el Margen de utilidad (%), favor de revisar.";
        public const string TRS_MSG_7 = "Debe indicar un valor numérico para el Margen de utilidad (%), favor de revisar.";
        /// <summary>
        /// States the same below-100 margin rule as MTR_MSG_9.
        /// </summary>
        public const string TRS_MSG_8 = "Debe indicar un valor menor a 100 para el Margen de utilidad (%), favor de revisar.";
        public const string TRS_MSG_9 = "Debe seleccionar un tipo, favor de revisar.";
        public const string TRS_MSG_10 = "Debe capturar el Motivo, favor de revisar.";
        public const string TRS_MSG_11 = "Debe existir al menos un Suproducto sugerido, favor de revisar.";
        public const string TRS_MSG_12 = "Existen Productos sugeridos sin escanear, favor de revisar.";
        public const string TRS_MSG_13 = "No se requiere transferencia sugerida para la almacén destino seleccionado.";
        /// <summary>
        /// {0} is the product that was not found.
        /// </summary>
        public const string TRS_MSG_14 = "No se encontró el Producto {0}";
        public const string TRS_MSG_15 = "El Código de Barras compuesto {0} es incorrecto, favor de revisar.";
        /// <summary>
        /// Same text as POS_MSG_7.
        /// </summary>
        public const string TRS_MSG_16 = "No existe información para exportar, favor de revisar.";
        public const string TRS_MSG_17 = "No existe información para calcular costo total, favor de revisar.";
        public const string TRS_MSG_18 = "Estás seguro que deseas regresar, los cambios no guardados se perderán?";
        public const string TRS_MSG_19 = "Estás seguro que deseas eliminar el producto de la lista?";
        /// <summary>
        /// Takes no arguments. The text warns that scanned data will be lost.
        /// </summary>
        public const string TRS_MSG_20 = "Está seguro que desea consultar nuevamente, lo escaneado se perderá?";

        #endregion

        #region Mensajes Reporte detalle órdenes de producción (SPD)

        public const string SPD_MSG_1 = "Estás seguro que deseas eliminar el detalle de la lista?";

        #endregion

        #region Mensajes Órdenes de Producción (POD)

        /// <summary>
        /// POD_MSG_1 asks for the input warehouse and POD_MSG_2 for the output warehouse. POD_MSG_7
        /// repeats the POD_MSG_2 text.
        /// </summary>
        public const string POD_MSG_1 = "Debe seleccionar un almacén de entrada, favor de revisar.";
        public const string POD_MSG_2 = "Debe seleccionar un almacén de salida, favor de revisar.";
        public const string POD_MSG_3 = "No se encontró el Producto {0}";
        /// <summary>
        /// {0} is the composite barcode that was rejected.
        /// </summary>
        public const string POD_MSG_4 = "El Código de Barras compuesto {0} es incorrecto, favor de revisar";
        public const string POD_MSG_5 = "Debe seleccionar un productor, favor de revisar.";
        public const string POD_MSG_6 = "Al menos un Producto requiere capturar la cantidad producida, favor de revisar.";
        public const string POD_MSG_7 = "Debe seleccionar un almacén de salida, favor de revisar.";
        public const string POD_MSG_8 = "Estás seguro que deseas cerrar la orden de producción?";
        public const string POD_MSG_9 = "Estás seguro que deseas realizar una carga parcial a la orden de producción?";
        /// <summary>
        /// Has no placeholders. The single quotes need no escaping in a C# string, but any literal
        /// brace added to a text that goes through string.Format must be doubled.
        /// </summary>
        public const string POD_MSG_10 = "Para cerrar una orden de producción con parcialidades debe activar la configuración 'Permitir carga parcial en cierre de orden de producción.' desde le portal web, favor de revisar.";
        /// <summary>
        /// POD_MSG_11 and POD_MSG_12 state the same rule for editing and for cancelling: an order
        /// that has partial loads blocks both.
        /// </summary>
        public const string POD_MSG_11 = "No se puede editar una orden de producción que cuenta con parcialidades, favor de revisar.";
        public const string POD_MSG_12 = "No se puede cancelar una orden de producción que cuenta con parcialidades, favor de revisar.";

        #endregion

        #region Mensajes Reporte de Ordenes de Producción (PRO)

        /// <summary>
        /// Same start/end wording as the other report regions.
        /// </summary>
        public const string PRO_MSG_1 = "Fecha inicio incorrecta, favor de revisar.";
        public const string PRO_MSG_2 = "Fecha fin incorrecta, favor de revisar.";
        public const string PRO_MSG_3 = "Estás seguro que deseas cancelar la orden de producción?";

        #endregion

        #region Mensajes Sugerencias de Órdenes de Producción (POS)

        /// <summary>
        /// POS_MSG_1 covers a date that cannot be read. POS_MSG_2 covers a date earlier than today.
        /// </summary>
        public const string POS_MSG_1 = "Fecha de producción incorrecta, favor de revisar.";
        public const string POS_MSG_2 = "Debe seleccionar una fecha de producción mayor o igual al día actual, favor de revisar.";
        public const string POS_MSG_3 = "Debe seleccionar un almacén de salida, favor de revisar.";
        /// <summary>
        /// Takes no arguments.
        /// </summary>
        public const string POS_MSG_4 = "Debe seleccionar al menos una sucursal, favor de revisar.";
        public const string POS_MSG_5 = "Debe existir al menos un Producto sugerido en la lista, favor de revisar.";
        public const string POS_MSG_6 = "No se requiere producción para las sucursales seleccionadas.";
        public const string POS_MSG_7 = "No existe información para exportar, favor de revisar.";
        public const string POS_MSG_8 = "Estás seguro que deseas continuar con la generación de la orden de producción sugerida?";
        public const string POS_MSG_9 = "Estás seguro que deseas eliminar el Producto sugerido?";
        public const string POS_MSG_10 = "Estás seguro que deseas cancelar la creación de la orden de producción sugerida?";
        /// <summary>
        /// Pick among the three by count: none, exactly one, or the number followed by _2.
        /// </summary>
        public const string POS_MSG_11_0 = "No existen sucursales seleccionadas";
        /// <summary>
        /// For a count of 3, the number followed by POS_MSG_11_2 gives "3 sucursales
        /// seleccionadas", because _2 begins with a space.
        /// </summary>
        public const string POS_MSG_11_1 = "1 sucursal seleccionada";
        public const string POS_MSG_11_2 = " sucursales seleccionadas";
        /// <summary>
        /// Takes no arguments. The text warns that quantity changes will be lost.
        /// </summary>
        public const string POS_MSG_12 = "Está seguro que desea consultar nuevamente, los cambios en cantidades se perderán?";

        #endregion

        #region Mensajes Reporte de Costos por Platillo (CXR)

        /// <summary>
        /// Same start/end date wording as the other report regions.
        /// </summary>
        public const string CXR_MSG_1 = "Fecha inicio incorrecta, favor de revisar.";
        public const string CXR_MSG_2 = "Fecha fin incorrecta, favor de revisar.";

        #endregion

        #region Mensajes Reporte de Ordenes de Producción Recibidas (POR)

        /// <summary>
        /// Same start/end date wording as the other report regions.
        /// </summary>
        public const string POR_MSG_1 = "Fecha inicio incorrecta, favor de revisar.";
        public const string POR_MSG_2 = "Fecha fin incorrecta, favor de revisar.";

        #endregion

        #region Mensajes Reporte de Transferencias Recibidas (TRR)

        /// <summary>
        /// Same start/end date wording as the other report regions.
        /// </summary>
        public const string TRR_MSG_1 = "Fecha inicio incorrecta, favor de revisar.";
        public const string TRR_MSG_2 = "Fecha fin incorrecta, favor de revisar.";

        #endregion

        #region Mensajes Paginación

        /// <summary>
        /// {0} and {1} are the first and last shown rows and {2} is the total.
        /// </summary>
        public const string PAG_MSG_1 = "Mostrando {0} - {1} de {2}";
        /// <summary>
        /// Takes no arguments.
        /// </summary>
        public const string PAG_MSG_2 = "Sin registros que mostrar";

        #endregion

        #region Mensajes Escaneo de SubProducto (SPP)

        /// <summary>
        /// {2} sits between two words with no spaces, so the caller must supply the spacing.
        /// </summary>
        public const string SPP_MSG_1 = "El Código de Barras {0} no corresponde al producto {1}{2}ya escaneado, favor de revisar.";
        /// <summary>
        /// {0} is the product key that was not found in the branch.
        /// </summary>
        public const string SPP_MSG_2 = "El producto con la clave {0} no existe en la sucursal, favor de revisar.";
        public const string SPP_MSG_3 = "Debe seleccionar un almacén de entrada, favor de revisar.";
        public const string SPP_MSG_4 = "Debe seleccionar un almacén de salida, favor de revisar.";
        /// <summary>
        /// SPP_MSG_5 covers a date that cannot be read. SPP_MSG_6 requires today or earlier, like
        /// ADJ_MSG_4.
        /// </summary>
        public const string SPP_MSG_5 = "Fecha incorrecta, favor de revisar.";
        public const string SPP_MSG_6 = "Debe seleccionar una fecha menor o igual al día actual, favor de revisar.";
        public const string SPP_MSG_7 = "Debe escanear al menos un producto, favor de revisar.";
        /// <summary>
        /// Takes two arguments in this order: the warehouse as {0}, then the branch as {1}.
        /// </summary>
        public const string SPP_MSG_8 = "Estás seguro que deseas agregar el producto escaneado al Inventario del almacén {0} en la sucursal {1}";
        public const string SPP_MSG_9 = "Estás seguro que deseas eliminar lo que ha sido escaneado?";

        #endregion

        #region Mensajes Impresion PDF (PRT)

        /// <summary>
        /// The three printing messages cover separate needs: a configured reader path, the reader
        /// application itself, and a configured folder for temporary PDF files.
        /// </summary>
        public const string PRT_MSG1 = "Para imprimir se requiere configurar la ruta de acrobat reader, favor de revisar.";
        public const string PRT_MSG2 = "Para imprimir se requiere la aplicación acrobat reader, favor de revisar.";
        public const string PRT_MSG3 = "Para imprimir se requiere configurar la ruta para archivos temporales PDF, favor de revisar.";
        #endregion

        #region Mensajes Server (SVR)

        /// <summary>
        /// Takes no arguments.
        /// </summary>
        public const string SVR_MSG1 = "Favor de configurar la url del servidor en el archivo de configuración.";
        #endregion


        /// <summary>
        /// Identifies which screen a shared dialog was opened from.
        /// </summary>
        public enum Window
        {
            /// <summary>
            /// Nested inside the static class, so it is referenced as WPF.Window. Values start at
            /// 1, so default(Window) is 0, which names no member.
            /// </summary>
            Transfers = 1, 
            ProductionOrders = 2,
            InputsByTransfer = 3,
            TransferReceived = 4,
            /// <summary>
            /// Screens that close themselves when they open the voucher; the viewer reopens the
            /// transfers list on close.
            /// </summary>
            SubProductTransferHistory = 5,
            /// <summary>
            /// Transferencias and AddTransfer are aliases with the value 5. ToString or
            /// Enum.GetName on 5 may return any of the three names, and a switch cannot list two of
            /// them as separate case labels.
            /// </summary>
            Transferencias = SubProductTransferHistory,
            AddTransfer = SubProductTransferHistory,
            /// <summary>
            /// Gives 6 explicitly. A member added after it without a value would get 7.
            /// </summary>
            ProductionOrderHistory = 6
        }
    }
}
