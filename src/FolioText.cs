/*
 * Serves the interface text for eight languages from fixed in-memory tables and stores the
 * reader's chosen language code in a small per-user XML settings file. At startup InitialLanguage
 * reads that file and returns the saved code, or "en" when there is nothing usable. Get then looks
 * up each on-screen string by language code and key. SaveLanguage writes a new choice back to the
 * file, keeping the file's other elements and swapping the finished file into place. Has is the
 * one check used by Get, InitialLanguage and SaveLanguage, and SettingsPath gives both file
 * methods the same location, so a code saved by one is what the other reads.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;

/// <summary>
/// A static holder with no instance state. The tables are built once, when the class is first
/// touched, and are only read after that, so every lookup sees the same data. A failure while
/// building them, such as a repeated key inside one language table, makes the first use of any
/// member fail.
/// </summary>
public static class FolioText
{
    /// <summary>
    /// The language codes in display order. Codes[i] pairs with Names[i]: index 4 holds "nb" here
    /// and "Norsk bokmål" in Names. Has checks Data, not this array. A code added here without a
    /// matching table in Data is rejected by Has, and Get throws for it, so all three must change
    /// together.
    /// </summary>
    public static readonly string[] Codes = new[] { "ru", "en", "es", "fr", "nb", "zh", "hi", "ar" };
    /// <summary>
    /// Each language's name written in that language, such as "Русский" for "ru" and "العربية" for
    /// "ar". A reader can find their own language in a list even when the current interface text is
    /// in a script they cannot read. The order must match Codes exactly, because the two arrays are
    /// joined only by index.
    /// </summary>
    public static readonly string[] Names = new[]
        { "Русский", "English", "Español", "Français", "Norsk bokmål", "中文", "हिन्दी", "العربية" };
    /// <summary>
    /// Outer key is a language code and inner key is a string name such as "open" or "bookStatus".
    /// Both use the default case-sensitive ordinal comparison, so "Open" is a different key from
    /// "open". The collection initializer calls Add for each pair, so writing a key twice in one
    /// table throws while the class initializes rather than quietly keeping one value. Several
    /// entries, such as menu "☰", smaller "A−" and bigger "A+", are the same in every table but
    /// still have to appear in each one, because Get never falls back to another language. Values
    /// with {0}, {1} or {2} are composite format templates.
    /// </summary>
    static readonly Dictionary<string, Dictionary<string,string>> Data = new Dictionary<string, Dictionary<string,string>>
    {
        { "ru", new Dictionary<string,string> {
            {"open","Открыть книгу"}, {"library","Книги и документы"}, {"menu","☰"}, {"smaller","A−"}, {"bigger","A+"},
            {"smallerTip","Уменьшить шрифт"}, {"biggerTip","Увеличить шрифт"}, {"night","День / ночь"}, {"find","Найти"},
            {"about","О программе"}, {"close","Закрыть"}, {"closeAbout","Закрыть окно «О программе»"}, {"language","Язык интерфейса"},
            {"contents","СОДЕРЖАНИЕ"},
            {"searchTip","Поиск по книге · Enter — следующий результат"},
            {"idle","Откройте книгу или перетащите её в окно · Ctrl+O · Ctrl+F · F11"},
            {"welcomeTitle","Ваши книги. В удобном виде."},
            {"welcomeBody","Откройте книгу. Читайте, ищите нужное и возвращайтесь к месту чтения."},
            {"welcomeFeatures","PDF / FB2 / EPUB / DjVu / DOCX / XLSX."},
            {"freedom","FOLIO / PELLATEC STUDIO"},
            {"slogan","Книга рядом."},
            {"aboutBody","Бесплатная лёгкая читалка PDF, FB2, EPUB и DjVu для Windows."},
            {"pdfContents","PDF · Оглавление открывается кнопкой слева на панели документа."},
            {"pdfOpening","Открываем PDF…"},{"pdfStatus","PDF · {0} · Страницы, масштаб, поиск и печать — на панели документа"},
            {"pdfFindError","Поиск PDF: {0}"},{"pdfDisplayError","Не удалось отобразить PDF: {0}"},
            {"externalLink","Внешняя ссылка: {0}"},{"invalidPdf","В файле не найден заголовок PDF."},
            {"bookFilter","Книги FB2 и PDF"},{"allFiles","Все файлы"},
            {"openError","Не удалось открыть книгу"},{"fileMissing","Файл не найден."},
            {"chooseFormat","Выберите книгу в формате FB2 или PDF · DOCX / XLSX."},
            {"invalidFb2","Это не файл FictionBook."},{"noText","В книге нет текста."},
            {"invalidXml","Файл FB2 повреждён или содержит запрещённые XML-сущности."},
            {"runtimeNeeded","Для PDF нужен Microsoft Edge WebView2 Runtime. Скачать: {0}"},
            {"bookStatus","{0} · {1} разделов · {2} изображений"}, {"imageMissing","[Изображение недоступно]"},
            {"noMatches","Совпадений нет"}, {"matchStatus","Фрагмент {0} из {1}"},
            {"pdfLanguageNotice","Язык интерфейса изменён. Повторно откройте PDF, чтобы перевести его панель."},
            {"brand","PELLATEC STUDIO"}, {"checkUpdates","Проверить обновления"}, {"updateAvailable","Доступна Folio {0} ↓"}, {"updateTitle","Новая версия Folio"},
            {"updateIdle","Обновления проверяются в фоне, не чаще раза в сутки."}, {"updateChecking","Проверяем обновления…"}, {"updateCurrent","Новой версии нет."}, {"updateOffline","Не удалось проверить обновления. Попробуйте позже."},
            {"downloadUpdate","Скачать и установить"}, {"later","Позже"}, {"whatsNew","Что нового"}, {"updateHelp","Обновление установится автоматически после подтверждения. Закладки и настройки сохранятся."},{"versionLabel","Версия"},
            {"supportLabel","Обратная связь"},
            {"saveAs","Сохранить как…"},{"cancel","Отмена"},
            {"loadingFile","Открываем: {0}"},{"loadingPrepare","Подготовка книги…"},
            {"loadingPages","Страница {0} из {1} · {2}%"},
            {"loadingFinalize","Страницы обработаны. Подготовка к показу…"},
            {"loadingDisplay","Открываем документ в окне…"},
            {"previousPage","← Назад"},{"nextPage","Вперёд →"},{"fitWidth","По ширине"},
            {"pageTotal","из {0}"},{"pageJump","Номер страницы · Enter"},
            {"djvuPage","DjVu · Страница {0} из {1}"},{"djvuLoadingPage","Загружаем страницу {0} из {1}…"},
            {"djvuNoSearch","DjVu отображается как скан. Поиск текста пока недоступен."},
            {"bookmarkAdd","+ Добавить закладку"},{"bookmarks","Закладки"},{"bookmarkEdit","Изменить закладку"},
            {"bookmarkTitle","Название"},{"bookmarkNote","Заметка (необязательно)"},{"bookmarkSave","Сохранить"},
            {"bookmarkGo","Перейти"},{"bookmarkDelete","Удалить"},{"bookmarkDeleteQuestion","Удалить эту закладку?"},
            {"bookmarksEmpty","Пока нет закладок. Откройте книгу и нажмите Ctrl+D."},
            {"bookmarkPdfHelp","Введите номер страницы PDF с панели документа. Встроенный просмотрщик не сообщает текущую страницу приложению."},
            {"bookmarkInvalid","Укажите название и корректный номер страницы."},{"bookmarkError","Не удалось сохранить или открыть закладки."},
            {"bookmarkSaved","Закладка сохранена · Ctrl+B — список"},{"bookmarkPage","Страница {0}"},{"bookmarkPercent","Прочитано: {0}%"},
            {"emailAddress","Электронная почта"},{"copyEmail","Скопировать"},{"emailCopied","Адрес скопирован"},
            {"bookmarkSearch","Поиск по названию книги или закладки"},{"bookmarkSearchClear","Очистить"},
            {"bookmarkSearchEmpty","Ничего не найдено. Измените запрос."},
            {"autoDownloading","Скачивание обновления…"},{"autoReady","Обновление проверено. Folio перезапустится; закладки и настройки сохранятся."},{"autoInstall","Установить и перезапустить"},{"autoInstalling","Установка обновления…"},{"autoFailed","Не удалось установить обновление. Текущая версия сохранена."},
            {"print","Печать"},
            {"djvuIndexing","Читаем текстовый слой…"},
            {"djvuNoText","В книге нет текстового слоя. Поиск по изображениям страниц невозможен без распознавания текста."},
            {"djvuSearchPrompt","Введите слово или фразу."},{"djvuMatches","Найдено совпадений: {0}"},
            {"printPreparing","Готовим страницы к печати: {0} из {1}"},
            {"printError","Не удалось напечатать документ."}
        } },
        { "en", new Dictionary<string,string> {
            {"open","Open book"}, {"library","Books and documents"}, {"menu","☰"}, {"smaller","A−"}, {"bigger","A+"},
            {"smallerTip","Decrease font size"}, {"biggerTip","Increase font size"}, {"night","Day / night"}, {"find","Find"},
            {"about","About"}, {"close","Close"}, {"closeAbout","Close About window"}, {"language","Interface language"},
            {"contents","CONTENTS"},
            {"searchTip","Search book · Enter for next match"},
            {"idle","Open a book or drop it here · Ctrl+O · Ctrl+F · F11"},
            {"welcomeTitle","Your books. Your reading space."},
            {"welcomeBody","Open a book. Read, search and return to your reading position."},
            {"welcomeFeatures","PDF / FB2 / EPUB / DjVu / DOCX / XLSX."},
            {"freedom","FOLIO / PELLATEC STUDIO"},
            {"slogan","A book by your side."},
            {"aboutBody","A free, lightweight PDF, FB2, EPUB and DjVu reader for Windows."},
            {"pdfContents","PDF · Use the contents button on the document toolbar."},
            {"pdfOpening","Opening PDF…"},{"pdfStatus","PDF · {0} · Pages, zoom, search and print are on the document toolbar"},
            {"pdfFindError","PDF search: {0}"},{"pdfDisplayError","Could not display PDF: {0}"},
            {"externalLink","External link: {0}"},{"invalidPdf","No PDF header was found in the file."},
            {"bookFilter","FB2 and PDF books"},{"allFiles","All files"},
            {"openError","Could not open the book"},{"fileMissing","File not found."},
            {"chooseFormat","Choose a book in FB2 or PDF format · DOCX / XLSX."},
            {"invalidFb2","This is not a FictionBook file."},{"noText","The book contains no text."},
            {"invalidXml","The FB2 file is damaged or contains prohibited XML entities."},
            {"runtimeNeeded","PDF requires Microsoft Edge WebView2 Runtime. Download: {0}"},
            {"bookStatus","{0} · {1} sections · {2} images"}, {"imageMissing","[Image unavailable]"},
            {"noMatches","No matches"}, {"matchStatus","Match {0} of {1}"},
            {"pdfLanguageNotice","Interface language changed. Reopen the PDF to change its toolbar language."},
            {"brand","PELLATEC STUDIO"}, {"checkUpdates","Check for updates"}, {"updateAvailable","Folio {0} is available ↓"}, {"updateTitle","New Folio version"},
            {"updateIdle","Updates are checked in the background, at most once a day."}, {"updateChecking","Checking for updates…"}, {"updateCurrent","No newer version is available."}, {"updateOffline","Could not check for updates. Try again later."},
            {"downloadUpdate","Download and install"}, {"later","Later"}, {"whatsNew","What’s new"}, {"updateHelp","The update will install after confirmation. Bookmarks and settings will be preserved."},{"versionLabel","Version"},
            {"supportLabel","Contact support"},
            {"saveAs","Save as…"},{"cancel","Cancel"},
            {"loadingFile","Opening: {0}"},{"loadingPrepare","Preparing book…"},
            {"loadingPages","Page {0} of {1} · {2}%"},
            {"loadingFinalize","Pages processed. Preparing display…"},
            {"loadingDisplay","Displaying document…"},
            {"previousPage","← Previous"},{"nextPage","Next →"},{"fitWidth","Fit width"},
            {"pageTotal","of {0}"},{"pageJump","Page number · Enter"},
            {"djvuPage","DjVu · Page {0} of {1}"},{"djvuLoadingPage","Loading page {0} of {1}…"},
            {"djvuNoSearch","DjVu is displayed as a scan. Text search is not available yet."},
            {"bookmarkAdd","+ Add bookmark"},{"bookmarks","Bookmarks"},{"bookmarkEdit","Edit bookmark"},
            {"bookmarkTitle","Title"},{"bookmarkNote","Note (optional)"},{"bookmarkSave","Save"},
            {"bookmarkGo","Go to"},{"bookmarkDelete","Delete"},{"bookmarkDeleteQuestion","Delete this bookmark?"},
            {"bookmarksEmpty","No bookmarks yet. Open a book and press Ctrl+D."},
            {"bookmarkPdfHelp","Enter the PDF page number shown in the document toolbar. The built-in viewer does not report its current page to the app."},
            {"bookmarkInvalid","Enter a title and a valid page number."},{"bookmarkError","Could not save or open bookmarks."},
            {"bookmarkSaved","Bookmark saved · Ctrl+B — list"},{"bookmarkPage","Page {0}"},{"bookmarkPercent","Read: {0}%"},
            {"emailAddress","Email address"},{"copyEmail","Copy"},{"emailCopied","Address copied"},
            {"bookmarkSearch","Search book or bookmark titles"},{"bookmarkSearchClear","Clear"},
            {"bookmarkSearchEmpty","No matches. Try another search."},
            {"autoDownloading","Downloading update…"},{"autoReady","Update verified. Folio will restart; bookmarks and settings will be preserved."},{"autoInstall","Install and restart"},{"autoInstalling","Installing update…"},{"autoFailed","Could not install the update. The current version is preserved."},
            {"print","Print"},
            {"djvuIndexing","Reading the text layer…"},
            {"djvuNoText","This book has no text layer. Scanned images require OCR before text search."},
            {"djvuSearchPrompt","Enter a word or phrase."},{"djvuMatches","Matches: {0}"},
            {"printPreparing","Preparing print pages: {0} of {1}"},
            {"printError","Could not print the document."}
        } },
        { "es", new Dictionary<string,string> {
            {"open","Abrir libro"}, {"library","Folio · PDF / FB2 / EPUB / DjVu"}, {"menu","☰"}, {"smaller","A−"}, {"bigger","A+"},
            {"smallerTip","Reducir el tamaño del texto"}, {"biggerTip","Aumentar el tamaño del texto"}, {"night","Día / noche"}, {"find","Buscar"},
            {"about","Acerca de"}, {"close","Cerrar"}, {"closeAbout","Cerrar la ventana Acerca de"}, {"language","Idioma de la interfaz"},
            {"contents","ÍNDICE"}, {"searchTip","Buscar en FB2 · Intro: siguiente resultado"},
            {"idle","FB2 / PDF · Arrastra un libro aquí · Ctrl+O: abrir · Ctrl+F: buscar · F11: pantalla completa"},
            {"welcomeTitle","Los libros merecen un lugar bonito."},
            {"welcomeBody","Abre un libro, busca y retoma la lectura."},
            {"welcomeFeatures","PDF / FB2 / EPUB / DjVu / DOCX / XLSX."},
            {"freedom","FOLIO / PELLATEC STUDIO"},
            {"slogan","Un libro a tu lado."},
            {"aboutBody","Lector gratuito y ligero de PDF, FB2, EPUB y DjVu para Windows."},
            {"pdfContents","PDF · Usa el botón de índice en la barra del documento."},
            {"pdfOpening","Abriendo PDF…"},
            {"pdfStatus","PDF · {0} · Páginas, zoom, búsqueda e impresión en la barra del documento"},
            {"pdfFindError","Búsqueda en PDF: {0}"},{"pdfDisplayError","No se pudo mostrar el PDF: {0}"},
            {"externalLink","Enlace externo: {0}"},{"invalidPdf","No se encontró una cabecera PDF en el archivo."},
            {"bookFilter","Libros FB2 y PDF"},{"allFiles","Todos los archivos"},
            {"openError","No se pudo abrir el libro"},{"fileMissing","No se encontró el archivo."},
            {"chooseFormat","Elige un libro en formato FB2 o PDF · DOCX / XLSX."},
            {"invalidFb2","Este archivo no es FictionBook."},{"noText","El libro no contiene texto."},
            {"invalidXml","El archivo FB2 está dañado o contiene entidades XML no permitidas."},
            {"runtimeNeeded","Para PDF se necesita Microsoft Edge WebView2 Runtime. Descargar: {0}"},
            {"bookStatus","{0} · {1} secciones · {2} imágenes"},
            {"imageMissing","[Imagen no disponible]"},{"noMatches","No hay coincidencias"},
            {"matchStatus","Resultado {0} de {1}"},
            {"pdfLanguageNotice","Idioma cambiado. Vuelve a abrir el PDF para cambiar el idioma de su barra."},
            {"brand","PELLATEC STUDIO"}, {"checkUpdates","Buscar actualizaciones"}, {"updateAvailable","Folio {0} disponible ↓"}, {"updateTitle","Nueva versión de Folio"},
            {"updateIdle","Las actualizaciones se comprueban en segundo plano, como máximo una vez al día."}, {"updateChecking","Buscando actualizaciones…"}, {"updateCurrent","No hay una versión más reciente."}, {"updateOffline","No se pudieron comprobar las actualizaciones. Inténtalo más tarde."},
            {"downloadUpdate","Descargar e instalar"}, {"later","Más tarde"}, {"whatsNew","Novedades"}, {"updateHelp","La actualización se instalará tras confirmar. Se conservarán los marcadores y ajustes."},{"versionLabel","Versión"},
            {"supportLabel","Contacto"},
            {"saveAs","Guardar como…"},{"cancel","Cancelar"},
            {"loadingFile","Abriendo: {0}"},{"loadingPrepare","Preparando libro…"},
            {"loadingPages","Página {0} de {1} · {2}%"},
            {"loadingFinalize","Páginas procesadas. Preparando vista…"},
            {"loadingDisplay","Mostrando documento…"},
            {"previousPage","← Anterior"},{"nextPage","Siguiente →"},{"fitWidth","Ajustar ancho"},
            {"pageTotal","de {0}"},{"pageJump","Número de página · Enter"},
            {"djvuPage","DjVu · Página {0} de {1}"},{"djvuLoadingPage","Cargando página {0} de {1}…"},
            {"djvuNoSearch","DjVu se muestra como imagen. La búsqueda de texto no está disponible."},
            {"bookmarkAdd","+ Añadir marcador"},{"bookmarks","Marcadores"},{"bookmarkEdit","Editar marcador"},
            {"bookmarkTitle","Título"},{"bookmarkNote","Nota (opcional)"},{"bookmarkSave","Guardar"},
            {"bookmarkGo","Ir a"},{"bookmarkDelete","Eliminar"},{"bookmarkDeleteQuestion","¿Eliminar este marcador?"},
            {"bookmarksEmpty","Aún no hay marcadores. Añadir: Ctrl+D."},
            {"bookmarkPdfHelp","Introduce el número de página PDF de la barra del documento. El visor integrado no comunica la página actual a la aplicación."},
            {"bookmarkInvalid","Introduce un título y un número de página válido."},{"bookmarkError","No se pudieron guardar o abrir los marcadores."},
            {"bookmarkSaved","Marcador guardado · Ctrl+B — lista"},{"bookmarkPage","Página {0}"},{"bookmarkPercent","Leído: {0}%"},
            {"emailAddress","Correo electrónico"},{"copyEmail","Copiar"},{"emailCopied","Dirección copiada"},
            {"bookmarkSearch","Buscar por título de libro o marcador"},{"bookmarkSearchClear","Limpiar"},
            {"bookmarkSearchEmpty","Sin resultados. Prueba otra búsqueda."},
            {"autoDownloading","Descargando actualización…"},
            {"autoReady","Actualización verificada. Folio se reiniciará conservando marcadores y ajustes."},
            {"autoInstall","Instalar y reiniciar"},{"autoInstalling","Instalando actualización…"},
            {"autoFailed","No se pudo instalar. Se conserva la versión actual."},
            {"print","Imprimir"},
            {"djvuIndexing","Leyendo el texto…"},
            {"djvuNoText","Este libro no contiene texto reconocible. Las imágenes requieren OCR."},
            {"djvuSearchPrompt","Escriba una palabra o frase."},{"djvuMatches","Coincidencias: {0}"},
            {"printPreparing","Preparando páginas: {0} de {1}"},
            {"printError","No se pudo imprimir."}
        } },
        { "fr", new Dictionary<string,string> {
            {"open","Ouvrir un livre"}, {"library","Folio · PDF / FB2 / EPUB / DjVu"}, {"menu","☰"}, {"smaller","A−"}, {"bigger","A+"},
            {"smallerTip","Réduire la taille du texte"}, {"biggerTip","Agrandir le texte"}, {"night","Jour / nuit"}, {"find","Rechercher"},
            {"about","À propos"}, {"close","Fermer"}, {"closeAbout","Fermer la fenêtre À propos"}, {"language","Langue de l’interface"},
            {"contents","SOMMAIRE"}, {"searchTip","Rechercher dans le FB2 · Entrée : résultat suivant"},
            {"idle","FB2 / PDF · Glissez un livre ici · Ctrl+O : ouvrir · Ctrl+F : rechercher · F11 : plein écran"},
            {"welcomeTitle","Les livres méritent un bel écrin."},
            {"welcomeBody","Ouvrez un livre, recherchez et reprenez votre lecture."},
            {"welcomeFeatures","PDF / FB2 / EPUB / DjVu / DOCX / XLSX."},
            {"freedom","FOLIO / PELLATEC STUDIO"},
            {"slogan","Un livre à vos côtés."},
            {"aboutBody","Lecteur gratuit et léger de PDF, FB2, EPUB et DjVu pour Windows."},
            {"pdfContents","PDF · Utilisez le bouton du sommaire dans la barre du document."},
            {"pdfOpening","Ouverture du PDF…"},
            {"pdfStatus","PDF · {0} · Pages, zoom, recherche et impression dans la barre du document"},
            {"pdfFindError","Recherche PDF : {0}"},{"pdfDisplayError","Impossible d’afficher le PDF : {0}"},
            {"externalLink","Lien externe : {0}"},{"invalidPdf","Aucun en-tête PDF n’a été trouvé dans le fichier."},
            {"bookFilter","Livres FB2 et PDF"},{"allFiles","Tous les fichiers"},
            {"openError","Impossible d’ouvrir le livre"},{"fileMissing","Fichier introuvable."},
            {"chooseFormat","Choisissez un livre au format FB2 ou PDF · DOCX / XLSX."},
            {"invalidFb2","Ce fichier n’est pas un fichier FictionBook."},{"noText","Le livre ne contient pas de texte."},
            {"invalidXml","Le fichier FB2 est endommagé ou contient des entités XML interdites."},
            {"runtimeNeeded","Microsoft Edge WebView2 Runtime est nécessaire pour les PDF. Télécharger : {0}"},
            {"bookStatus","{0} · {1} sections · {2} images"},
            {"imageMissing","[Image indisponible]"},{"noMatches","Aucun résultat"},
            {"matchStatus","Résultat {0} sur {1}"},
            {"pdfLanguageNotice","Langue modifiée. Rouvrez le PDF pour changer la langue de sa barre d’outils."},
            {"brand","PELLATEC STUDIO"}, {"checkUpdates","Rechercher des mises à jour"}, {"updateAvailable","Folio {0} est disponible ↓"}, {"updateTitle","Nouvelle version de Folio"},
            {"updateIdle","Les mises à jour sont vérifiées en arrière-plan, au plus une fois par jour."}, {"updateChecking","Recherche de mises à jour…"}, {"updateCurrent","Aucune nouvelle version n’est disponible."}, {"updateOffline","Impossible de vérifier les mises à jour. Réessayez plus tard."},
            {"downloadUpdate","Télécharger et installer"}, {"later","Plus tard"}, {"whatsNew","Nouveautés"}, {"updateHelp","La mise à jour sera installée après confirmation. Les signets et réglages seront conservés."},{"versionLabel","Version"},
            {"supportLabel","Nous contacter"},
            {"saveAs","Enregistrer sous…"},{"cancel","Annuler"},
            {"loadingFile","Ouverture : {0}"},{"loadingPrepare","Préparation du livre…"},
            {"loadingPages","Page {0} sur {1} · {2}%"},
            {"loadingFinalize","Pages traitées. Préparation de l’affichage…"},
            {"loadingDisplay","Affichage du document…"},
            {"previousPage","← Précédente"},{"nextPage","Suivante →"},{"fitWidth","Largeur"},
            {"pageTotal","sur {0}"},{"pageJump","Numéro de page · Entrée"},
            {"djvuPage","DjVu · Page {0} sur {1}"},{"djvuLoadingPage","Chargement de la page {0} sur {1}…"},
            {"djvuNoSearch","DjVu est affiché comme image. La recherche de texte est indisponible."},
            {"bookmarkAdd","+ Ajouter un marque-page"},{"bookmarks","Marque-pages"},{"bookmarkEdit","Modifier le marque-page"},
            {"bookmarkTitle","Titre"},{"bookmarkNote","Note (facultative)"},{"bookmarkSave","Enregistrer"},
            {"bookmarkGo","Aller à"},{"bookmarkDelete","Supprimer"},{"bookmarkDeleteQuestion","Supprimer ce marque-page ?"},
            {"bookmarksEmpty","Aucun marque-page. Ajouter : Ctrl+D."},
            {"bookmarkPdfHelp","Saisissez le numéro de page PDF affiché dans la barre du document. Le lecteur intégré ne transmet pas la page actuelle à l’application."},
            {"bookmarkInvalid","Saisissez un titre et un numéro de page valide."},{"bookmarkError","Impossible d’enregistrer ou d’ouvrir les marque-pages."},
            {"bookmarkSaved","Marque-page enregistré · Ctrl+B — liste"},{"bookmarkPage","Page {0}"},{"bookmarkPercent","Lu : {0}%"},
            {"emailAddress","Adresse e-mail"},{"copyEmail","Copier"},{"emailCopied","Adresse copiée"},
            {"bookmarkSearch","Rechercher un titre de livre ou de marque-page"},{"bookmarkSearchClear","Effacer"},
            {"bookmarkSearchEmpty","Aucun résultat. Modifiez la recherche."},
            {"autoDownloading","Téléchargement…"},
            {"autoReady","Mise à jour vérifiée. Folio redémarrera en conservant les signets et réglages."},
            {"autoInstall","Installer et redémarrer"},{"autoInstalling","Installation…"},
            {"autoFailed","Installation impossible. La version actuelle est conservée."},
            {"print","Imprimer"},
            {"djvuIndexing","Lecture du texte…"},
            {"djvuNoText","Ce livre ne contient pas de texte. Les images nécessitent une reconnaissance OCR."},
            {"djvuSearchPrompt","Saisissez un mot ou une phrase."},{"djvuMatches","Résultats : {0}"},
            {"printPreparing","Préparation des pages : {0} sur {1}"},
            {"printError","Impossible d’imprimer le document."}
        } },
        { "nb", new Dictionary<string,string> {
            {"open","Åpne bok"}, {"library","Folio · PDF / FB2 / EPUB / DjVu"}, {"menu","☰"}, {"smaller","A−"}, {"bigger","A+"},
            {"smallerTip","Mindre skrift"}, {"biggerTip","Større skrift"}, {"night","Dag / natt"}, {"find","Søk"},
            {"about","Om Folio"}, {"close","Lukk"}, {"closeAbout","Lukk Om-vinduet"}, {"language","Grensesnittspråk"},
            {"contents","INNHOLD"}, {"searchTip","Søk i FB2 · Enter for neste treff"},
            {"idle","FB2 / PDF · Dra en bok hit · Ctrl+O: åpne · Ctrl+F: søk · F11: fullskjerm"},
            {"welcomeTitle","Bøker fortjener et vakkert sted."},
            {"welcomeBody","Åpne en bok, søk og fortsett der du slapp."},
            {"welcomeFeatures","PDF / FB2 / EPUB / DjVu / DOCX / XLSX."},
            {"freedom","FOLIO / PELLATEC STUDIO"},
            {"slogan","En bok ved din side."},
            {"aboutBody","En gratis, lett PDF-, FB2-, EPUB- og DjVu-leser for Windows."},
            {"pdfContents","PDF · Bruk innholdsknappen på dokumentverktøylinjen."},
            {"pdfOpening","Åpner PDF…"}, {"pdfStatus","PDF · {0} · Sider, zoom, søk og utskrift på dokumentverktøylinjen"},
            {"pdfFindError","PDF-søk: {0}"},{"pdfDisplayError","Kunne ikke vise PDF: {0}"},
            {"externalLink","Ekstern lenke: {0}"},{"invalidPdf","Filen mangler en PDF-header."},
            {"bookFilter","FB2- og PDF-bøker"},{"allFiles","Alle filer"},
            {"openError","Kunne ikke åpne boken"},{"fileMissing","Fant ikke filen."},
            {"chooseFormat","Velg en bok i FB2- eller PDF-format · DOCX / XLSX."},
            {"invalidFb2","Dette er ikke en FictionBook-fil."},{"noText","Boken inneholder ingen tekst."},
            {"invalidXml","FB2-filen er skadet eller inneholder XML-entiteter som ikke er tillatt."},
            {"runtimeNeeded","PDF krever Microsoft Edge WebView2 Runtime. Last ned: {0}"},
            {"bookStatus","{0} · {1} deler · {2} bilder"},{"imageMissing","[Bildet er ikke tilgjengelig]"},
            {"noMatches","Ingen treff"},{"matchStatus","Treff {0} av {1}"},
            {"pdfLanguageNotice","Språket er endret. Åpne PDF-en på nytt for å endre språket på verktøylinjen."},
            {"brand","PELLATEC STUDIO"}, {"checkUpdates","Se etter oppdateringer"}, {"updateAvailable","Folio {0} er tilgjengelig ↓"}, {"updateTitle","Ny versjon av Folio"},
            {"updateIdle","Oppdateringer sjekkes i bakgrunnen, høyst én gang i døgnet."}, {"updateChecking","Ser etter oppdateringer…"}, {"updateCurrent","Ingen nyere versjon er tilgjengelig."}, {"updateOffline","Kunne ikke se etter oppdateringer. Prøv igjen senere."},
            {"downloadUpdate","Last ned og installer"}, {"later","Senere"}, {"whatsNew","Hva er nytt"}, {"updateHelp","Oppdateringen installeres etter bekreftelse. Bokmerker og innstillinger beholdes."},{"versionLabel","Versjon"},
            {"supportLabel","Kontakt"},
            {"saveAs","Lagre som…"},{"cancel","Avbryt"},
            {"loadingFile","Åpner: {0}"},{"loadingPrepare","Forbereder bok…"},
            {"loadingPages","Side {0} av {1} · {2}%"},
            {"loadingFinalize","Sider behandlet. Forbereder visning…"},
            {"loadingDisplay","Viser dokument…"},
            {"previousPage","← Forrige"},{"nextPage","Neste →"},{"fitWidth","Tilpass bredde"},
            {"pageTotal","av {0}"},{"pageJump","Sidenummer · Enter"},
            {"djvuPage","DjVu · Side {0} av {1}"},{"djvuLoadingPage","Laster side {0} av {1}…"},
            {"djvuNoSearch","DjVu vises som skann. Tekstsøk er ikke tilgjengelig."},
            {"bookmarkAdd","+ Legg til bokmerke"},{"bookmarks","Bokmerker"},{"bookmarkEdit","Rediger bokmerke"},
            {"bookmarkTitle","Tittel"},{"bookmarkNote","Notat (valgfritt)"},{"bookmarkSave","Lagre"},
            {"bookmarkGo","Gå til"},{"bookmarkDelete","Slett"},{"bookmarkDeleteQuestion","Slette dette bokmerket?"},
            {"bookmarksEmpty","Ingen bokmerker ennå. Legg til: Ctrl+D."},
            {"bookmarkPdfHelp","Skriv inn PDF-sidenummeret fra dokumentets verktøylinje. Den innebygde viseren oppgir ikke gjeldende side til appen."},
            {"bookmarkInvalid","Skriv inn en tittel og et gyldig sidenummer."},{"bookmarkError","Kunne ikke lagre eller åpne bokmerker."},
            {"bookmarkSaved","Bokmerke lagret · Ctrl+B — liste"},{"bookmarkPage","Side {0}"},{"bookmarkPercent","Lest: {0}%"},
            {"emailAddress","E-postadresse"},{"copyEmail","Kopier"},{"emailCopied","Adressen er kopiert"},
            {"bookmarkSearch","Søk etter bok- eller bokmerketittel"},{"bookmarkSearchClear","Tøm"},
            {"bookmarkSearchEmpty","Ingen treff. Prøv et annet søk."},
            {"autoDownloading","Laster ned oppdatering…"},
            {"autoReady","Oppdateringen er kontrollert. Folio starter på nytt og beholder bokmerker og innstillinger."},
            {"autoInstall","Installer og start på nytt"},{"autoInstalling","Installerer oppdatering…"},
            {"autoFailed","Kunne ikke installere. Gjeldende versjon er beholdt."},
            {"print","Skriv ut"},
            {"djvuIndexing","Leser tekstlaget…"},
            {"djvuNoText","Boken har ikke tekstlag. Skannede bilder krever OCR."},
            {"djvuSearchPrompt","Skriv et ord eller uttrykk."},{"djvuMatches","Treff: {0}"},
            {"printPreparing","Klargjør sider: {0} av {1}"},
            {"printError","Kunne ikke skrive ut dokumentet."}
        } },
        { "zh", new Dictionary<string,string> {
            {"open","打开图书"}, {"library","Folio · PDF / FB2 / EPUB / DjVu"}, {"menu","☰"}, {"smaller","A−"}, {"bigger","A+"},
            {"smallerTip","缩小字号"}, {"biggerTip","放大字号"}, {"night","日间 / 夜间"}, {"find","查找"},
            {"about","关于 Folio"}, {"close","关闭"}, {"closeAbout","关闭关于窗口"}, {"language","界面语言"},
            {"contents","目录"}, {"searchTip","在 FB2 中查找 · 按 Enter 查找下一项"},
            {"idle","FB2 / PDF · 将图书拖入窗口 · Ctrl+O 打开 · Ctrl+F 查找 · F11 全屏"},
            {"welcomeTitle","为好书，留一处美好的空间。"},
            {"welcomeBody","打开书籍，阅读、搜索并继续上次阅读。"},
            {"welcomeFeatures","PDF / FB2 / EPUB / DjVu / DOCX / XLSX."},
            {"freedom","FOLIO / PELLATEC STUDIO"},
            {"slogan","好书，就在身边。"},
            {"aboutBody","适用于 Windows 的免费轻量 PDF、FB2、EPUB 和 DjVu 阅读器。"},
            {"pdfContents","PDF · 使用文档工具栏上的目录按钮。"},
            {"pdfOpening","正在打开 PDF…"},{"pdfStatus","PDF · {0} · 使用文档工具栏翻页、缩放、查找和打印"},
            {"pdfFindError","PDF 搜索：{0}"},{"pdfDisplayError","无法显示 PDF：{0}"},
            {"externalLink","外部链接：{0}"},{"invalidPdf","文件中未找到 PDF 标头。"},
            {"bookFilter","FB2 和 PDF 图书"},{"allFiles","所有文件"},
            {"openError","无法打开图书"},{"fileMissing","未找到文件。"},
            {"chooseFormat","请选择 FB2 或 PDF 格式的图书。 · DOCX / XLSX."},
            {"invalidFb2","这不是 FictionBook 文件。"},{"noText","图书中没有正文。"},
            {"invalidXml","FB2 文件已损坏或包含不允许的 XML 实体。"},
            {"runtimeNeeded","阅读 PDF 需要 Microsoft Edge WebView2 Runtime。下载：{0}"},
            {"bookStatus","{0} · {1} 个章节 · {2} 张图片"},
            {"imageMissing","[图片不可用]"},{"noMatches","未找到匹配项"},
            {"matchStatus","第 {0} 项，共 {1} 项"},
            {"pdfLanguageNotice","界面语言已更改。重新打开 PDF 即可更改其工具栏语言。"},
            {"brand","PELLATEC STUDIO"}, {"checkUpdates","检查更新"}, {"updateAvailable","Folio {0} 已推出 ↓"}, {"updateTitle","Folio 新版本"},
            {"updateIdle","在后台检查更新，每天最多一次。"}, {"updateChecking","正在检查更新…"}, {"updateCurrent","暂无更新版本。"}, {"updateOffline","无法检查更新，请稍后重试。"},
            {"downloadUpdate","下载并安装"}, {"later","稍后"}, {"whatsNew","更新内容"}, {"updateHelp","确认后安装更新。书签和设置将保留。"},{"versionLabel","版本"},
            {"supportLabel","联系支持"},
            {"saveAs","另存为…"},{"cancel","取消"},
            {"loadingFile","正在打开：{0}"},{"loadingPrepare","正在准备书籍…"},
            {"loadingPages","第 {0} 页，共 {1} 页 · {2}%"},
            {"loadingFinalize","页面已处理，正在准备显示…"},
            {"loadingDisplay","正在显示文档…"},
            {"previousPage","← 上一页"},{"nextPage","下一页 →"},{"fitWidth","适合宽度"},
            {"pageTotal","共 {0} 页"},{"pageJump","页码 · 回车"},
            {"djvuPage","DjVu · 第 {0} 页，共 {1} 页"},{"djvuLoadingPage","正在加载第 {0} 页，共 {1} 页…"},
            {"djvuNoSearch","DjVu 显示为扫描图像，暂不支持文字搜索。"},
            {"bookmarkAdd","+ 添加书签"},{"bookmarks","书签"},{"bookmarkEdit","编辑书签"},
            {"bookmarkTitle","标题"},{"bookmarkNote","备注（可选）"},{"bookmarkSave","保存"},
            {"bookmarkGo","跳转"},{"bookmarkDelete","删除"},{"bookmarkDeleteQuestion","删除此书签？"},
            {"bookmarksEmpty","暂无书签。按 Ctrl+D 添加。"},
            {"bookmarkPdfHelp","输入文档工具栏中的 PDF 页码。内置阅读器不会向应用提供当前页码。"},
            {"bookmarkInvalid","请输入标题和有效页码。"},{"bookmarkError","无法保存或打开书签。"},
            {"bookmarkSaved","书签已保存 · Ctrl+B 查看列表"},{"bookmarkPage","第 {0} 页"},{"bookmarkPercent","已读：{0}%"},
            {"emailAddress","电子邮箱"},{"copyEmail","复制"},{"emailCopied","地址已复制"},
            {"bookmarkSearch","搜索书名或书签标题"},{"bookmarkSearchClear","清除"},
            {"bookmarkSearchEmpty","没有结果，请修改搜索内容。"},
            {"autoDownloading","正在下载更新…"},
            {"autoReady","更新已验证。Folio 将重新启动，书签和设置将保留。"},
            {"autoInstall","安装并重新启动"},{"autoInstalling","正在安装更新…"},
            {"autoFailed","无法安装更新。当前版本已保留。"},
            {"print","打印"},
            {"djvuIndexing","正在读取文本层…"},
            {"djvuNoText","此书没有文本层。扫描图像需要先进行 OCR 识别。"},
            {"djvuSearchPrompt","请输入词语或短语。"},{"djvuMatches","匹配：{0}"},
            {"printPreparing","正在准备打印页：{0}/{1}"},
            {"printError","无法打印文档。"}
        } },
        { "hi", new Dictionary<string,string> {
            {"open","किताब खोलें"}, {"library","Folio · PDF / FB2 / EPUB / DjVu"}, {"menu","☰"}, {"smaller","A−"}, {"bigger","A+"},
            {"smallerTip","अक्षर छोटे करें"}, {"biggerTip","अक्षर बड़े करें"}, {"night","दिन / रात"}, {"find","खोजें"},
            {"about","Folio के बारे में"}, {"close","बंद करें"}, {"closeAbout","परिचय विंडो बंद करें"}, {"language","इंटरफ़ेस की भाषा"},
            {"contents","विषय-सूची"}, {"searchTip","FB2 में खोजें · अगला परिणाम: Enter"},
            {"idle","FB2 / PDF · किताब यहाँ खींचें · खोलें: Ctrl+O · खोजें: Ctrl+F · पूर्ण स्क्रीन: F11"},
            {"welcomeTitle","किताबों को भी एक सुंदर जगह चाहिए।"},
            {"welcomeBody","किताब खोलें, खोजें और वहीं से पढ़ना जारी रखें।"},
            {"welcomeFeatures","PDF / FB2 / EPUB / DjVu / DOCX / XLSX."},
            {"freedom","FOLIO / PELLATEC STUDIO"},
            {"slogan","किताब आपके साथ।"},
            {"aboutBody","Windows के लिए मुफ़्त और हल्का PDF, FB2, EPUB और DjVu रीडर।"},
            {"pdfContents","PDF · दस्तावेज़ के टूलबार पर विषय-सूची का बटन दबाएँ।"},
            {"pdfOpening","PDF खुल रहा है…"},{"pdfStatus","PDF · {0} · पृष्ठ, ज़ूम, खोज और प्रिंट दस्तावेज़ के टूलबार पर हैं"},
            {"pdfFindError","PDF में खोज: {0}"},{"pdfDisplayError","PDF नहीं दिखाया जा सका: {0}"},
            {"externalLink","बाहरी लिंक: {0}"},{"invalidPdf","फ़ाइल में PDF हेडर नहीं मिला।"},
            {"bookFilter","FB2 और PDF किताबें"},{"allFiles","सभी फ़ाइलें"},
            {"openError","किताब नहीं खुल सकी"},{"fileMissing","फ़ाइल नहीं मिली।"},
            {"chooseFormat","FB2 या PDF फ़ॉर्मैट की किताब चुनें। · DOCX / XLSX."},
            {"invalidFb2","यह FictionBook फ़ाइल नहीं है।"},{"noText","किताब में कोई पाठ नहीं है।"},
            {"invalidXml","FB2 फ़ाइल खराब है या उसमें निषिद्ध XML एंटिटियाँ हैं।"},
            {"runtimeNeeded","PDF के लिए Microsoft Edge WebView2 Runtime चाहिए। डाउनलोड: {0}"},
            {"bookStatus","{0} · {1} खंड · {2} चित्र"},{"imageMissing","[चित्र उपलब्ध नहीं है]"},{"noMatches","कोई परिणाम नहीं मिला"},
            {"matchStatus","परिणाम {0} / {1}"},
            {"pdfLanguageNotice","इंटरफ़ेस की भाषा बदल गई है। PDF के टूलबार की भाषा बदलने के लिए उसे फिर खोलें।"},
            {"brand","PELLATEC STUDIO"}, {"checkUpdates","अपडेट जाँचें"}, {"updateAvailable","Folio {0} उपलब्ध है ↓"}, {"updateTitle","Folio का नया संस्करण"},
            {"updateIdle","अपडेट की जाँच पृष्ठभूमि में, दिन में अधिकतम एक बार होती है।"}, {"updateChecking","अपडेट जाँचे जा रहे हैं…"}, {"updateCurrent","कोई नया संस्करण उपलब्ध नहीं है।"}, {"updateOffline","अपडेट जाँचे नहीं जा सके। बाद में फिर कोशिश करें।"},
            {"downloadUpdate","डाउनलोड और इंस्टॉल करें"}, {"later","बाद में"}, {"whatsNew","नया क्या है"}, {"updateHelp","पुष्टि के बाद अपडेट इंस्टॉल होगा। बुकमार्क और सेटिंग्स सुरक्षित रहेंगी।"},{"versionLabel","संस्करण"},
            {"supportLabel","संपर्क करें"},
            {"saveAs","इस रूप में सहेजें…"},{"cancel","रद्द करें"},
            {"loadingFile","खोल रहे हैं: {0}"},{"loadingPrepare","किताब तैयार हो रही है…"},
            {"loadingPages","पृष्ठ {0} / {1} · {2}%"},
            {"loadingFinalize","पृष्ठ तैयार हैं। प्रदर्शन की तैयारी…"},
            {"loadingDisplay","दस्तावेज़ दिखा रहे हैं…"},
            {"previousPage","← पिछला"},{"nextPage","अगला →"},{"fitWidth","चौड़ाई में फ़िट"},
            {"pageTotal","कुल {0}"},{"pageJump","पृष्ठ संख्या · Enter"},
            {"djvuPage","DjVu · पृष्ठ {0} / {1}"},{"djvuLoadingPage","पृष्ठ {0} / {1} लोड हो रहा है…"},
            {"djvuNoSearch","DjVu स्कैन के रूप में दिखता है। पाठ खोज अभी उपलब्ध नहीं है।"},
            {"bookmarkAdd","+ बुकमार्क जोड़ें"},{"bookmarks","बुकमार्क"},{"bookmarkEdit","बुकमार्क संपादित करें"},
            {"bookmarkTitle","शीर्षक"},{"bookmarkNote","नोट (वैकल्पिक)"},{"bookmarkSave","सहेजें"},
            {"bookmarkGo","यहाँ जाएँ"},{"bookmarkDelete","हटाएँ"},{"bookmarkDeleteQuestion","यह बुकमार्क हटाएँ?"},
            {"bookmarksEmpty","अभी कोई बुकमार्क नहीं है। जोड़ें: Ctrl+D।"},
            {"bookmarkPdfHelp","दस्तावेज़ टूलबार में दिखाई गई PDF पृष्ठ संख्या दर्ज करें। अंतर्निहित दर्शक ऐप को वर्तमान पृष्ठ नहीं बताता।"},
            {"bookmarkInvalid","शीर्षक और सही पृष्ठ संख्या दर्ज करें।"},{"bookmarkError","बुकमार्क सहेजे या खोले नहीं जा सके।"},
            {"bookmarkSaved","बुकमार्क सहेजा गया · Ctrl+B — सूची"},{"bookmarkPage","पृष्ठ {0}"},{"bookmarkPercent","पढ़ा गया: {0}%"},
            {"emailAddress","ईमेल पता"},{"copyEmail","कॉपी करें"},{"emailCopied","पता कॉपी किया गया"},
            {"bookmarkSearch","पुस्तक या बुकमार्क के शीर्षक में खोजें"},{"bookmarkSearchClear","साफ़ करें"},
            {"bookmarkSearchEmpty","कोई परिणाम नहीं। खोज बदलें।"},
            {"autoDownloading","अपडेट डाउनलोड हो रहा है…"},
            {"autoReady","अपडेट सत्यापित है। Folio पुनः शुरू होगा; बुकमार्क और सेटिंग्स सुरक्षित रहेंगी।"},
            {"autoInstall","इंस्टॉल करके पुनः शुरू करें"},{"autoInstalling","अपडेट इंस्टॉल हो रहा है…"},
            {"autoFailed","अपडेट इंस्टॉल नहीं हुआ। वर्तमान संस्करण सुरक्षित है।"},
            {"print","प्रिंट"},
            {"djvuIndexing","पाठ परत पढ़ रहे हैं…"},
            {"djvuNoText","इस पुस्तक में पाठ परत नहीं है। स्कैन के लिए OCR आवश्यक है।"},
            {"djvuSearchPrompt","शब्द या वाक्यांश लिखें।"},{"djvuMatches","मिलान: {0}"},
            {"printPreparing","प्रिंट पृष्ठ तैयार: {0}/{1}"},
            {"printError","दस्तावेज़ प्रिंट नहीं हो सका।"}
        } },
        { "ar", new Dictionary<string,string> {
            {"open","فتح كتاب"}, {"library","Folio · PDF / FB2 / EPUB / DjVu"}, {"menu","☰"}, {"smaller","A−"}, {"bigger","A+"},
            {"smallerTip","تصغير الخط"}, {"biggerTip","تكبير الخط"}, {"night","نهار / ليل"}, {"find","بحث"},
            {"about","حول Folio"}, {"close","إغلاق"}, {"closeAbout","إغلاق نافذة حول البرنامج"}, {"language","لغة الواجهة"},
            {"contents","المحتويات"}, {"searchTip","بحث في FB2 · Enter للنتيجة التالية"},
            {"idle","FB2 / PDF · اسحب كتابًا إلى النافذة · Ctrl+O للفتح · Ctrl+F للبحث · F11 لملء الشاشة"},
            {"welcomeTitle","تستحق الكتب مكانًا جميلًا."},
            {"welcomeBody","افتح كتابًا وابحث واستأنف القراءة."},
            {"welcomeFeatures","PDF / FB2 / EPUB / DjVu / DOCX / XLSX."},
            {"freedom","FOLIO / PELLATEC STUDIO"},
            {"slogan","كتاب إلى جانبك."},
            {"aboutBody","قارئ مجاني وخفيف لملفات PDF وFB2 وEPUB وDjVu على Windows."},
            {"pdfContents","PDF · استخدم زر المحتويات في شريط أدوات المستند."},
            {"pdfOpening","جارٍ فتح PDF…"},{"pdfStatus","PDF · {0} · الصفحات والتكبير والبحث والطباعة في شريط أدوات المستند"},
            {"pdfFindError","البحث في PDF: {0}"},{"pdfDisplayError","تعذّر عرض PDF: {0}"},
            {"externalLink","رابط خارجي: {0}"},{"invalidPdf","لم يُعثر على ترويسة PDF في الملف."},
            {"bookFilter","كتب FB2 وPDF"},{"allFiles","جميع الملفات"},
            {"openError","تعذّر فتح الكتاب"},{"fileMissing","لم يُعثر على الملف."},
            {"chooseFormat","اختر كتابًا بتنسيق FB2 أو PDF · DOCX / XLSX."},
            {"invalidFb2","هذا ليس ملف FictionBook."},{"noText","لا يحتوي الكتاب على نص."},
            {"invalidXml","ملف FB2 تالف أو يحتوي على كيانات XML غير مسموح بها."},
            {"runtimeNeeded","يتطلب PDF تثبيت Microsoft Edge WebView2 Runtime. التنزيل: {0}"},
            {"bookStatus","{0} · {1} أقسام · {2} صور"},{"imageMissing","[الصورة غير متاحة]"},
            {"noMatches","لا توجد نتائج"},{"matchStatus","النتيجة {0} من {1}"},
            {"pdfLanguageNotice","تغيّرت لغة الواجهة. أعد فتح PDF لتغيير لغة شريط أدواته."},
            {"brand","PELLATEC STUDIO"}, {"checkUpdates","التحقق من التحديثات"}, {"updateAvailable","يتوفر Folio {0} ↓"}, {"updateTitle","إصدار جديد من Folio"},
            {"updateIdle","يُتحقق من التحديثات في الخلفية، مرة واحدة يوميًا على الأكثر."}, {"updateChecking","جارٍ التحقق من التحديثات…"}, {"updateCurrent","لا يتوفر إصدار أحدث."}, {"updateOffline","تعذّر التحقق من التحديثات. حاول لاحقًا."},
            {"downloadUpdate","تنزيل وتثبيت"}, {"later","لاحقًا"}, {"whatsNew","ما الجديد"}, {"updateHelp","سيُثبت التحديث بعد التأكيد. ستُحفظ الإشارات المرجعية والإعدادات."},{"versionLabel","الإصدار"},
            {"supportLabel","التواصل"},
            {"saveAs","حفظ باسم…"},{"cancel","إلغاء"},
            {"loadingFile","فتح: {0}"},{"loadingPrepare","جارٍ تجهيز الكتاب…"},
            {"loadingPages","الصفحة {0} من {1} · {2}%"},
            {"loadingFinalize","تمت معالجة الصفحات. جارٍ تجهيز العرض…"},
            {"loadingDisplay","جارٍ عرض المستند…"},
            {"previousPage","← السابق"},{"nextPage","التالي →"},{"fitWidth","ملاءمة العرض"},
            {"pageTotal","من {0}"},{"pageJump","رقم الصفحة · Enter"},
            {"djvuPage","DjVu · الصفحة {0} من {1}"},{"djvuLoadingPage","جارٍ تحميل الصفحة {0} من {1}…"},
            {"djvuNoSearch","يُعرض DjVu كصورة ممسوحة. البحث النصي غير متاح بعد."},
            {"bookmarkAdd","+ إضافة إشارة مرجعية"},{"bookmarks","الإشارات المرجعية"},{"bookmarkEdit","تعديل الإشارة"},
            {"bookmarkTitle","العنوان"},{"bookmarkNote","ملاحظة (اختياري)"},{"bookmarkSave","حفظ"},
            {"bookmarkGo","انتقال"},{"bookmarkDelete","حذف"},{"bookmarkDeleteQuestion","حذف هذه الإشارة المرجعية؟"},
            {"bookmarksEmpty","لا توجد إشارات بعد. للإضافة: Ctrl+D."},
            {"bookmarkPdfHelp","أدخل رقم صفحة PDF الظاهر في شريط المستند. لا يرسل العارض المدمج رقم الصفحة الحالية إلى التطبيق."},
            {"bookmarkInvalid","أدخل عنوانًا ورقم صفحة صالحًا."},{"bookmarkError","تعذر حفظ الإشارات المرجعية أو فتحها."},
            {"bookmarkSaved","تم حفظ الإشارة · Ctrl+B — القائمة"},{"bookmarkPage","الصفحة {0}"},{"bookmarkPercent","تمت قراءة: {0}%"},
            {"emailAddress","البريد الإلكتروني"},{"copyEmail","نسخ"},{"emailCopied","تم نسخ العنوان"},
            {"bookmarkSearch","البحث بعنوان الكتاب أو الإشارة"},{"bookmarkSearchClear","مسح"},
            {"bookmarkSearchEmpty","لا توجد نتائج. جرّب بحثًا آخر."},
            {"autoDownloading","جارٍ تنزيل التحديث…"},
            {"autoReady","تم التحقق من التحديث. ستُعاد تشغيل Folio مع حفظ الإشارات المرجعية والإعدادات."},
            {"autoInstall","تثبيت وإعادة التشغيل"},{"autoInstalling","جارٍ تثبيت التحديث…"},
            {"autoFailed","تعذر تثبيت التحديث. تم الاحتفاظ بالإصدار الحالي."},
            {"print","طباعة"},
            {"djvuIndexing","جارٍ قراءة طبقة النص…"},
            {"djvuNoText","لا يحتوي الكتاب على طبقة نصية. تتطلب الصور التعرف الضوئي على النص."},
            {"djvuSearchPrompt","أدخل كلمة أو عبارة."},{"djvuMatches","النتائج: {0}"},
            {"printPreparing","تجهيز الصفحات: {0} من {1}"},
            {"printError","تعذرت طباعة المستند."}
        } }
    };

    /// <summary>
    /// The null check comes first because Dictionary.ContainsKey throws ArgumentNullException for a
    /// null key. Here null simply returns false. Matching is exact: "en" passes, while "EN", " en"
    /// and "" all return false. This test keeps InitialLanguage from returning an unsupported code
    /// and stops SaveLanguage from storing one.
    /// </summary>
    public static bool Has(string code) { return code != null && Data.ContainsKey(code); }
    /// <summary>
    /// Looks up in two steps: first the language table by code, then the string by key. The result
    /// is the raw stored value. Placeholders are not filled here.
    /// </summary>
    public static string Get(string code, string key)
    {
        // An unknown or null code fails with ArgumentException naming the "code" parameter. That
        // keeps it apart from the KeyNotFoundException a missing key raises on the next line, so
        // the exception type tells a caller which argument was bad.
        if (!Has(code)) throw new ArgumentException("Unknown UI language", "code");
        // A key missing from this language's table throws KeyNotFoundException, even if another
        // table has that key; no English fallback exists. For a template, a caller fills the
        // numbered slots itself. For example, string.Format on en "bookStatus" with "Dune", 12 and
        // 3 gives "Dune · 12 sections · 3 images".
        return Data[code][key];
    }
    /// <summary>
    /// Turns an interface code into a culture name string. Only two codes get a region-qualified
    /// form. Every other value comes back unchanged, including codes Has rejects and null, because
    /// this method does not check the code.
    /// </summary>
    public static string CultureName(string code)
    {
        // "nb" becomes "nb-NO", the Norwegian Bokmål culture for Norway.
        if (code == "nb") return "nb-NO";
        // "zh" becomes "zh-CN", the Chinese culture for China, matching the simplified characters
        // used in the zh table.
        if (code == "zh") return "zh-CN";
        // The other six supported codes, "ru", "en", "es", "fr", "hi" and "ar", already work as
        // neutral culture names. For example, "fr" returns "fr".
        return code;
    }
    /// <summary>
    /// Returns the saved code only if the settings file exists, parses within the reader limits and
    /// holds a language child with a value Has accepts. Every other outcome, including any
    /// exception, returns "en". The caller always gets a code that Get accepts and never gets an
    /// exception.
    /// </summary>
    public static string InitialLanguage()
    {
        // This try covers path lookup, file access and parsing alike. Whatever fails, the method
        // reaches the "en" fallback at the end instead of stopping startup.
        try
        {
            // Uses the same location SettingsPath gives SaveLanguage, so a choice saved earlier is
            // what gets read here.
            string path = SettingsPath();
            // On the first run no file exists yet, and the method goes straight to the "en"
            // default without trying to parse anything.
            if (File.Exists(path))
            {
                // DtdProcessing.Prohibit makes any DOCTYPE in the file throw an XmlException. The
                // null XmlResolver means no outside resource is fetched while reading.
                // MaxCharactersInDocument stops parsing with an XmlException once the file passes
                // 65536 characters. Each of these failures is caught and gives "en". The using
                // block closes the reader before the method returns.
                using (XmlReader reader = XmlReader.Create(path, new XmlReaderSettings
                {
                    DtdProcessing = DtdProcessing.Prohibit,
                    XmlResolver = null,
                    MaxCharactersInDocument = 65536
                }))
                {
                    // Element("language") looks only at direct children of the root, whatever the
                    // root is named. The explicit string conversion of a missing element gives
                    // null instead of throwing. For a file holding
                    // <folio><language>fr</language></folio>, code becomes "fr".
                    string code = (string)XDocument.Load(reader).Root.Element("language");
                    // Has screens the stored text exactly as it is. "fr" is returned. "FR", " fr
                    // ", an empty element, a missing element or a code with no table all fall
                    // through to "en".
                    if (Has(code)) return code;
                }
            }
        }
        catch { }
        // The single exit for every case without a usable stored code: no file, unreadable file,
        // missing or unknown value, or any exception caught above.
        return "en";
    }
    /// <summary>
    /// Builds the full path of the settings file under the current user's local application data
    /// folder, inside two nested folders. It is the only place the location is defined, so the
    /// reader and the writer cannot drift apart.
    /// </summary>
    static string SettingsPath()
    {
        // Path.Combine joins the segments with the platform separator, giving a path that ends in
        // settings.xml. The folders are not created here; SaveLanguage does that before writing.
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "RenbeFen", "Folio", "settings.xml");
    }
    /// <summary>
    /// Reads the settings file, changes only its language element, and writes it back through a
    /// temporary file. Other children of a readable folio root are kept. The method returns nothing
    /// and throws nothing, so a caller cannot tell whether the choice was stored.
    /// </summary>
    public static void SaveLanguage(string code)
    {
        // A code Has rejects, including null, returns before the file is touched. This method
        // therefore never writes a value that InitialLanguage would throw away.
        if (!Has(code)) return;
        // The outer try catches any failure in creating the folder, saving, replacing or moving.
        // The language choice is then simply not stored, and the program carries on.
        try
        {
            // Uses the same path InitialLanguage reads, so the next start picks up the code saved
            // here.
            string path = SettingsPath();
            // Creates both nested folders when they are missing and does nothing when they already
            // exist. A first save needs this, because saving the temporary file does not create
            // folders.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The starting document: an empty folio root. It is kept when there is no file, when
            // the file cannot be parsed, or when its root is not folio. In those cases the written
            // file holds only the language element.
            var x = new XDocument(new XElement("folio"));
            // When the file is missing, parsing is skipped and the fresh document from above is
            // used.
            if (File.Exists(path))
            {
                // A parse failure is caught here, not by the outer try, so a damaged file does not
                // block saving. The fresh document then replaces it. For example, a truncated file
                // becomes <folio><language>es</language></folio>.
                try
                {
                    // Uses the same limits as InitialLanguage, so a file one method refuses is
                    // refused by the other too. The reader is closed at the end of this using
                    // block, so this method holds no open handle on settings.xml when the file is
                    // replaced below.
                    using (XmlReader reader = XmlReader.Create(path, new XmlReaderSettings
                    {
                        DtdProcessing = DtdProcessing.Prohibit,
                        XmlResolver = null,
                        MaxCharactersInDocument = 65536
                    }))
                    {
                        // Loads the whole existing document, so every element under its root can
                        // be written back unchanged.
                        var doc = XDocument.Load(reader);
                        // The parsed document is kept only if its root is an element named folio
                        // with no namespace. The string converts to an XName, so a folio root in
                        // any namespace does not match, and the fresh document is used instead.
                        if (doc.Root != null && doc.Root.Name == "folio") x = doc;
                    }
                }
                catch { }
            }
            // SetElementValue replaces the text of an existing language child, or adds one as the
            // root's last child when there is none. Other children are left alone. For example,
            // <folio><theme>night</theme></folio> saved with "ar" becomes
            // <folio><theme>night</theme><language>ar</language></folio>.
            x.Root.SetElementValue("language", code);
            // The temporary file sits in the same folder as the target, named from the target path
            // plus a fresh GUID written as 32 hex digits without hyphens, then ".next". An example
            // is settings.xml.3f2a…9c.next. A new GUID on every call keeps two saves from writing
            // to the same temporary file.
            string temp = path + "." + Guid.NewGuid().ToString("N") + ".next";
            // The whole document is written to the temporary file first. The real settings file
            // stays untouched until this write has finished.
            x.Save(temp);
            // File.Replace swaps the finished file over the existing one in a single step, so a
            // reader never sees a half-written document. The null argument means no backup copy of
            // the old file is kept. File.Replace fails when the target does not exist, so a first
            // save moves the temporary file into place instead. If either fails, the temporary
            // file is removed so none are left in the settings folder.
            try { if (File.Exists(path)) File.Replace(temp, path, null); else File.Move(temp, path); }
            catch { File.Delete(temp); throw; }
        }
        catch { }
    }
}
