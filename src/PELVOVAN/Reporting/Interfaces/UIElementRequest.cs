namespace PELVOVAN.Reporting.Interfaces
{
    /// <summary>
    /// Функция обратного вызова для запроса UI элементов в преложениях
    /// </summary>
    /// <param name="type">Тип запрашиваемого элемента управления</param>
    /// <param name="name">Имя элемента управления</param>
    /// <param name="o">Желаемый элемент управления</param>
    public delegate void UIElementRequestDelegate(System.Type type, string name, ref object o);
}
